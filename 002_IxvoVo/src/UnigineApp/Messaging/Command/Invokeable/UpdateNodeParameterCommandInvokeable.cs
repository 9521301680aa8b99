/*
 * Handles UP_N_PARAM: invoke reads a node number, a parameter number and a double value, and sends
 * them through an UpdateNodeParameterTask to EntityManager.Instance.updateNodeParameter.
 */
using UT = UnityEngine.Assertions.Assert;
using NPMessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
using NPMessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateNodeParameterCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UP_N_PARAM";

        public UpdateNodeParameterCommandInvokeable () : base(TYPE)
		{
		}
		
        public override void invoke(NPMessageData args, NPMessageDataBuilder returned)
		{
			int node = args.getInt ("N");
			int parameter = args.getInt ("P");
			double value = args.getDouble ("V");

			Execute(new UpdateNodeParameterTask(node, parameter, value));
		}
	}

	/// <summary>
	/// A task carries one of three kinds of value, chosen by which constructor is used; the other
	/// two value fields keep their defaults of 0 or null.
	/// </summary>
	public class UpdateNodeParameterTask : AbstractUnityTask
	{
		public int node;
		public int parameter;
		public double value;
        public double[] arrayValue;
        public string stringValue;

		public UpdateNodeParameterTask()
		{
		}

		public UpdateNodeParameterTask(int node, int parameter, double value)
		{
			this.node = node;
			this.parameter = parameter;
			this.value = value;
		}

        public UpdateNodeParameterTask(int node, int parameter, double[] doubleArray)
        {
            this.node = node;
            this.parameter = parameter;
            this.arrayValue = doubleArray;
        }

        public UpdateNodeParameterTask(int node, int parameter, string stringValue)
        {
            this.node = node;
            this.parameter = parameter;
            this.stringValue = stringValue;
        }

		/// <summary>
		/// All three value fields go to updateNodeParameter together; tasks built by invoke use the
		/// double constructor, so their arrayValue and stringValue are null.
		/// </summary>
		public override void Execute()
		{
			EntityManager.Instance.updateNodeParameter(node, parameter, value, arrayValue, stringValue);
		}
	}

}

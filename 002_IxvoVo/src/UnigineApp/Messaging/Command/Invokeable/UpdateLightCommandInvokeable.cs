/*
 * Handles UP_LGT: invoke stores the call id, reads a light id, an integer light mask, a transform
 * matrix and a parameter array, and wraps them in an UpdateLightTask whose Execute forwards them
 * to EntityManager.Instance.updateLight.
 */
using UT = UnityEngine.Assertions.Assert;
using NPMessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
using NPMessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateLightCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UP_LGT";
		
        public UpdateLightCommandInvokeable() : base(TYPE)
		{

		}
		
        public override void invoke(NPMessageData args, NPMessageDataBuilder returned)
		{
            // CID is written to the inherited callId field before Execute is called with the task.
            callId = args.getLong("CID");
			long id = args.getLong("ID");
			int lightMask = args.getInt("LM");
			double[] matrix = args.getDoubleArray("M");
			// The P array ends up in the task's parameters field; neither array is copied or
			// length-checked here.
			double[] lightParameters = args.getDoubleArray("P");

			Execute(new UpdateLightTask(id, lightMask, matrix, lightParameters));
		}
	}

	public class UpdateLightTask : AbstractUnityTask
	{
		public long id;
		public int lightMask;
        public double[] matrix;
		public double[] parameters;

		public UpdateLightTask()
		{
		}

		public UpdateLightTask(long id, int lightMask, double[] matrix, double[] parameters)
		{
	        this.id = id;
		    this.lightMask = lightMask;
		    this.matrix = matrix;
			this.parameters = parameters;
		}

		public override void Execute()
		{
			EntityManager.Instance.updateLight(id, lightMask, matrix, parameters);
		}
	}
}

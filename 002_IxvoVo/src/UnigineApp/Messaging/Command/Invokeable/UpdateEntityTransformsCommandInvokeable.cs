/*
 * Handles UP_ENT_TRANS: invoke records the call id, reads an entity id, an index and a matrix
 * given as a double array, and forwards them through an UpdateEntityTransformsTask to
 * EntityManager.Instance.updateEntityTransforms.
 */
using NP = net.zalvevex.wellania.namedpipe;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;
 
namespace UnigineApp.Messaging.Command.Invokeable
{
	public class UpdateEntityTransformsCommandInvokeable : AbstractUnityCommandInvokeable
	{
		public const string TYPE = "UP_ENT_TRANS";

		public UpdateEntityTransformsCommandInvokeable() : base(TYPE)
		{

		}

		public override void invoke(NP.messaging.message.MessageData args, NP.messaging.message.MessageDataBuilder returned)
		{
			// CID goes into the inherited callId field before Execute is called; the remaining
			// values travel in the task.
			callId = args.getLong("CID");
			long id = args.getLong("ID");
			int index = args.getInt("I");
			double[] matrix = args.getDoubleArray("M");

			Execute(new UpdateEntityTransformsTask(id, index, matrix));
		}
	}

	public class UpdateEntityTransformsTask : AbstractUnityTask
	{
		public long id;
		public int index;
        public double[] matrix;

		public UpdateEntityTransformsTask()
		{
		}

		public UpdateEntityTransformsTask(long id, int index, double[] matrix)
		{
			this.id = id;
			this.index = index;
			this.matrix = matrix;
		}

		public override void Execute()
		{
			EntityManager.Instance.updateEntityTransforms(id, index, matrix);
		}
	}
}

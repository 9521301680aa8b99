/*
 * Handles UP_TRACK_POS: invoke reads a tracker name from T and a position double array from POS,
 * and wraps both in an UpdateTrackerPositionTask for the inherited Execute.
 */
using UT = UnityEngine.Assertions.Assert;
using NP = net.zalvevex.wellania.namedpipe;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateTrackerPositionCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UP_TRACK_POS";

        public UpdateTrackerPositionCommandInvokeable () : base (TYPE)
		{
		}
		
        public override void invoke(NP.messaging.message.MessageData args, NP.messaging.message.MessageDataBuilder returned)
		{
			string tracker = args.getString ("T");
            // The tracker is identified by its string name, and POS is stored as received, without
            // a length check.
            double[] pos = args.getDoubleArray ("POS");

			Execute (new UpdateTrackerPositionTask (tracker, pos));
		}
	}

	public class UpdateTrackerPositionTask : AbstractUnityTask
	{
		public string tracker;
        public double[] pos;
		
		public UpdateTrackerPositionTask(string tracker, double[] pos)
		{
			this.tracker = tracker;
            this.pos = pos;
		}

		public override void Execute()
		{
		}
	}
}

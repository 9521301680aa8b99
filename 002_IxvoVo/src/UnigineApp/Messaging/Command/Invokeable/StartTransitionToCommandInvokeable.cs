/*
 * Handles START_TRANSITION_TO: invoke logs receipt, reads the destination entity id, a destination
 * type code, position and direction double arrays, a floor height and an optional list of ids, and
 * wraps them in a StartTransitionToTask whose Execute forwards them to
 * EntityManager.Instance.startTransitionTo.
 */
using UT = UnityEngine.Assertions.Assert;
using NP = net.zalvevex.wellania.namedpipe;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;
namespace UnigineApp.Messaging.Command.Invokeable
{
	public class StartTransitionToCommandInvokeable : AbstractUnityCommandInvokeable
	{
		public const string TYPE = "START_TRANSITION_TO";

		public StartTransitionToCommandInvokeable() : base(TYPE)
		{

		}

		public override void invoke(NP.messaging.message.MessageData args, NP.messaging.message.MessageDataBuilder returned)
		{
			Debug.Log("StartTransitionToCommand received");
			long destinationEntityId = args.getLong("EID");
			int destinationType = args.getInt("T");
			double[] position = args.getDoubleArray ("P");
			double[] direction = args.getDoubleArray ("D");
			double destinationFloorHeight = args.getDouble("FL");
            // FIDS is optional; when the message has no long array under that key, avatarIDs stays
            // null and that null is passed on to the task.
            long[] avatarIDs = null;
            if (args.containsLongArray("FIDS")) {
                avatarIDs = args.getLongArray("FIDS");
            }
			
			Execute(new StartTransitionToTask(destinationEntityId, destinationType, position, direction, destinationFloorHeight, avatarIDs));
		}
	}


	public class StartTransitionToTask : AbstractUnityTask
	{
		public long destinationEntityId;
		public int destinationType;
		public double[] position;
		public double[] direction;
		public double destinationFloorHeight;
        public long[] avatarIDs;

		public StartTransitionToTask()
		{
		}

		public StartTransitionToTask(long destEntityId, int destinationType, double[] position, double[] direction, double destinationFloorHeight, long[] avatarIDs)
		{
	        this.destinationEntityId = destEntityId;
		    this.destinationType = destinationType;
		    this.position = position;
		    this.direction = direction;
		    this.destinationFloorHeight = destinationFloorHeight;
            this.avatarIDs = avatarIDs;
		}

		/// <summary>
		/// Position and direction are split into three separate components each, so both arrays
		/// need at least three entries; a shorter array fails here rather than in invoke, which
		/// stores the arrays without checking them.
		/// </summary>
		public override void Execute()
		{
			EntityManager.Instance.startTransitionTo(destinationEntityId, destinationType, position[0], position[1], position[2], direction[0], direction[1], direction[2], destinationFloorHeight, avatarIDs, true);
		}
	}
}

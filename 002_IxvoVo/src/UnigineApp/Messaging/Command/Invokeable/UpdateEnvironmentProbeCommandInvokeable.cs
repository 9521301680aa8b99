/*
 * Handles UP_ENV: invoke reads a probe id, an integer message code, a position array and a
 * parameter array, and an UpdateEnvironmentProbeTask later passes them unchanged to
 * EntityManager.Instance.updateEnvironmentProbes.
 */
using UT = UnityEngine.Assertions.Assert;
using NPMessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
using NPMessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
	public class UpdateEnvironmentProbeCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UP_ENV";
		
        public UpdateEnvironmentProbeCommandInvokeable() : base(TYPE)
		{

		}

        public override void invoke(NPMessageData args, NPMessageDataBuilder returned)
		{
			long id = args.getLong("ID");
			// M is an integer code passed through as is; it is interpreted by
			// updateEnvironmentProbes, not here.
			int message = args.getInt("M");
			double[] position = args.getDoubleArray("POS");
            // No length check is made on POS or PAR; both arrays reach the task exactly as
            // received.
            double[] parameters = args.getDoubleArray("PAR");

			Execute(new UpdateEnvironmentProbeTask(id, message, position, parameters));
		}
	}

	public class UpdateEnvironmentProbeTask : AbstractUnityTask
	{
		public long id;
		public int message;
        public double[] position;
        public double[] parameters;

		public UpdateEnvironmentProbeTask()
		{
		}

		public UpdateEnvironmentProbeTask(long id, int message, double[] position, double[] parameters)
		{
	        this.id = id;
		    this.message = message;
		    this.position = position;
		    this.parameters = parameters;
		}

		public override void Execute()
		{
            EntityManager.Instance.updateEnvironmentProbes(id, message, position, parameters);
		}
	}
}

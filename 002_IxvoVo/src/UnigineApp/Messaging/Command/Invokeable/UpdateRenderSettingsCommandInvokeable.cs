/*
 * Handles UP_REND_SET: invoke reads the RP double array and stores it, unchanged and uncopied, in
 * an UpdateRenderSettingsTask that is passed to the inherited Execute.
 */
using UT = UnityEngine.Assertions.Assert;
using NP = net.zalvevex.wellania.namedpipe;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateRenderSettingsCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UP_REND_SET";

        public UpdateRenderSettingsCommandInvokeable() : base (TYPE)
		{
		}

        public override void invoke(NP.messaging.message.MessageData args, NP.messaging.message.MessageDataBuilder returned)
		{
            // RP is the only key read; the whole parameter set arrives as a single array.
            double[] renderParams = args.getDoubleArray("RP");
			
			Execute(new UpdateRenderSettingsTask(renderParams));
		}
	}



    public class UpdateRenderSettingsTask : AbstractUnityTask
	{
        public double[] renderParams;
        
		public UpdateRenderSettingsTask(double[] renderParams)
		{
            this.renderParams = renderParams;
		}

		public override void Execute()
		{
		}
	}

}

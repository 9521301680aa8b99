namespace UnigineApp.Messaging.Command.Invokeable
{

using net.zalvevex.wellania.namedpipe.messaging.message;

	// Unity-side hook for Initialize IPC call issued by host application. Cannot be invoked directly.
	public class InitializeCommandInvokeable : AbstractUnityCommandInvokeable {

		// The type
		public const string TYPE = "INIT";

		public InitializeCommandInvokeable() : base(TYPE)
		{
		}

		public override void invoke(MessageData args, MessageDataBuilder returned) {
			string appPath = args.getString("AP");
			bool doVR = args.getBoolean("VR");
			bool doOculus = args.getBoolean("O");
			bool doVive = args.getBoolean("V");
			bool doIceScapes = args.getBoolean("I");
			int x = args.getInt("X");
			int y = args.getInt("Y");
			// The arguments are read first, so a missing key fails during reading. Either way, the
			// call always ends in InvalidOperationException.
			throw new System.InvalidOperationException("Call not expected");
		}

	}

}

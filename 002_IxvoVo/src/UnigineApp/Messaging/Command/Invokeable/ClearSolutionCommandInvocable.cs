namespace UnigineApp.Messaging.Command.Invokeable {

using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

// Command received when switching between exercises.  It doesn't look like the animation manager tolerates performing actions on objects
// without a scheduled delay.  The animation manager modifies its queue, causing subsequent calls to it to fail.
// Even using the null parent queue as this Command Invokeable used to do doesn't work .
public class ClearSolutionCommandInvocable : AbstractUnityCommandInvokeable {
	public const string TYPE = "CLR_SOL";

	public ClearSolutionCommandInvocable() : base(TYPE) {
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		// Schedule the removal of the solution entities to be processed by the main unity thread.
		// If this processing is performed by by the netjson parser thread, then the animation manager may be modifying its schedule
		// at the same time causing an error.
		Execute(new ClearSolutionTask());
	}
}

}

/*
 * Registry of broadcast commands; its only addition is the label "broadcast command invoker" that
 * it returns to the base.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	internal class ForgedBroadcastCommandInvokerRegistry : AbstractForgedCommandRegistry<ForgedBroadcastCommand>
	{
		protected override string getForgedObjectDescription()
		{
			return "broadcast command invoker";
		}
	}

}

/*
 * Registry of invoker commands, which ForgedCommandFactory uses to build proxies.
 */
using System;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class ForgedCommandInvokerRegistry : AbstractForgedCommandRegistry<ForgedCommand>
	{
		protected override String getForgedObjectDescription()
		{
			return "command invoker";
		}
	}

}

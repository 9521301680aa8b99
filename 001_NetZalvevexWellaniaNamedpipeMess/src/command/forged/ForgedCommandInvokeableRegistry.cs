/*
 * Registry of invokeable commands; the description only shapes the duplicate-registration
 * messages.
 */
using System;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class ForgedCommandInvokeableRegistry : AbstractForgedCommandRegistry<ForgedCommand>
	{
		protected override String getForgedObjectDescription()
		{
			return "command invokeable";
		}
	}

}

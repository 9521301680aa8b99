/*
 * Supplies the default factories for invokeable targets, invoker handlers and broadcast invoker
 * handlers. Every method is virtual, so a subclass can replace any one of them.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class DefaultForgedCommandContext : ForgedCommandContext
	{
		/// <summary>
		/// ForgedCommandInvokeableFactory calls this once per createCommands run.
		/// </summary>
		public virtual ForgedCommandInvokeableTargetFactory createForgedCommandInvokeableTargetFactory()
		{
			return new DefaultForgedCommandInvokeableTargetFactory();
		}

		public virtual ForgedCommandInvokerInvocationHandlerFactory createForgedCommandInvokerInvocationHandlerFactory()
		{
			return new DefaultForgedCommandInvokerInvocationHandlerFactory();
		}

		public virtual ForgedBroadcastCommandInvokerInvocationHandlerFactory createForgedBroadcastCommandInvokerInvocationHandlerFactory()
		{
			return new DefaultForgedBroadcastCommandInvokerInvocationHandlerFactory();
		}
	}

}

/*
 * Broadcast form of a forged command. It binds the proxied interface type, its handler, the
 * command name and the method signatures keyed by string, and adds nothing to the base.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	using MethodSignature = net.zalvevex.wellania.namedpipe.messaging.command.forged.param.MethodSignature;

    public class ForgedBroadcastCommand : ForgedCommand
    {
		public ForgedBroadcastCommand(System.Type clazz, DefaultForgedBroadcastCommandInvokerInvocationHandler invocationHandler, string name, System.Collections.Generic.IDictionary<string, MethodSignature> methods)
			: base(clazz, invocationHandler, name, methods)
		{
		}
    }
}

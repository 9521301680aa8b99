/*
 * Creates broadcast invocation handlers by instantiating the class named in the interface's
 * attribute, which needs a public parameterless constructor.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	using ForgedBroadcastCommandInvoker = net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast.attribute.ForgedBroadcastCommandInvoker;

	public class DefaultForgedBroadcastCommandInvokerInvocationHandlerFactory : ForgedBroadcastCommandInvokerInvocationHandlerFactory
	{
		public DefaultForgedBroadcastCommandInvokerInvocationHandler createForgedBroadcastCommandInvokerInvocationHandler(System.Type type, ForgedBroadcastCommandInvoker forgedBroadcastCommandInvokerAnnotation)
		{
			// The type argument is not used. A configured class that does not derive from the
			// default handler makes this cast throw InvalidCastException.
			return (DefaultForgedBroadcastCommandInvokerInvocationHandler)System.Activator.CreateInstance(forgedBroadcastCommandInvokerAnnotation.InvocationHandlerClass);
		}
	}

}

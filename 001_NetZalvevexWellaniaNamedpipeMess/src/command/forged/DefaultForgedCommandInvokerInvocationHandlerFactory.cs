/*
 * Creates the handler from the type named by the invoker attribute.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using System;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class DefaultForgedCommandInvokerInvocationHandlerFactory : ForgedCommandInvokerInvocationHandlerFactory
	{
		public virtual ForgedCommandInvokerInvocationHandler createForgedCommandInvokerInvocationHandler(Type clazz, ForgedCommandInvoker forgedCommandInvokerAnnotation)
		{
			// Needs a parameterless constructor, and the cast throws if that type does not
			// implement ForgedCommandInvokerInvocationHandler.
			return (ForgedCommandInvokerInvocationHandler)Activator.CreateInstance(forgedCommandInvokerAnnotation.InvocationHandlerClass);
		}
	}

}

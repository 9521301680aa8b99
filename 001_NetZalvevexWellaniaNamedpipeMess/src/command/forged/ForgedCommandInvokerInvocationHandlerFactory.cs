namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	using attribute;

    /// <summary>
    /// ForgedCommandInvokerInvocationHandlerFactory -- Responsible for creating invocation handlers 
    /// for forged commands.
    /// </summary>
	public interface ForgedCommandInvokerInvocationHandlerFactory
	{
        /// <summary>
        /// Creates a ForgedCommandInvokerInvocationHandler given a type and a forgedCommandInvoker
        /// attribute.
        /// </summary>
		ForgedCommandInvokerInvocationHandler createForgedCommandInvokerInvocationHandler(
							System.Type type,
							ForgedCommandInvoker forgedCommandInvokerAnnotation);
	}
}

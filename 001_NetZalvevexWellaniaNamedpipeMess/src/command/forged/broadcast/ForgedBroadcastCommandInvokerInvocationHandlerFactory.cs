namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{
    using ForgedBroadcastCommandInvoker = broadcast.attribute.ForgedBroadcastCommandInvoker;

    /// <summary>
    /// ForgedBroadcastCommandInvokerInvocationHandlerFactory -- factory to create an invocation handler over a 
    /// forged client broadcast command.
    /// </summary>
    public interface ForgedBroadcastCommandInvokerInvocationHandlerFactory
    {
        /// <summary>
        /// Returns the concrete default handler type rather than an interface.
        /// </summary>
        DefaultForgedBroadcastCommandInvokerInvocationHandler createForgedBroadcastCommandInvokerInvocationHandler(
            System.Type type, ForgedBroadcastCommandInvoker forgedBroadcastCommandInvokerAnnotation);
    }
}

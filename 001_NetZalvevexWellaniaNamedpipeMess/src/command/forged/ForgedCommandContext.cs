namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	using ForgedBroadcastCommandInvokerInvocationHandlerFactory = broadcast.ForgedBroadcastCommandInvokerInvocationHandlerFactory;

    /// <summary>
    /// ForgedCommandContext -- Context of the forged commands that are available for this client.
    /// Used during setup of the ClientMessageService
    /// </summary>
    public interface ForgedCommandContext
	{
        /// <summary>
        /// Creates a factory that will maintain a list of forged command invokable targets
        /// </summary>
        /// <returns>ForgedCommandInvokeableTargetFactory</returns>
		ForgedCommandInvokeableTargetFactory createForgedCommandInvokeableTargetFactory();

        /// <summary>
        /// Creates a factory to manage the creation of ForgedCommandInvokerInvocationHandlers
        /// </summary>
        /// <returns>ForgedCommandInvokerInvocationHandlerFactory</returns>
		ForgedCommandInvokerInvocationHandlerFactory createForgedCommandInvokerInvocationHandlerFactory();
		
        /// <summary>
        /// Creates a factory to manage the creation of ForgedBroadcastCommandInvokerInvocationHandlers
        /// </summary>
        /// <returns>ForgedBroadcastCommandInvokerInvocationHandlerFactory</returns>
		ForgedBroadcastCommandInvokerInvocationHandlerFactory createForgedBroadcastCommandInvokerInvocationHandlerFactory();	
	}
}

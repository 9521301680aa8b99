namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	using proxy;
    using Castle.DynamicProxy;

    /// <summary>
    /// ForgedCommandInvokerInvocationHandler -- responsible for handling invocations of remote
    /// method using Castle DynamicProxy
    /// </summary>
    public interface ForgedCommandInvokerInvocationHandler : CommandInvoker, Messageable, IInterceptor
	{
		/// <summary>
		/// Binds the forged command description this handler intercepts calls for.
		/// </summary>
		void setForgedCommand(ForgedCommand forgedCommand);
	}
}

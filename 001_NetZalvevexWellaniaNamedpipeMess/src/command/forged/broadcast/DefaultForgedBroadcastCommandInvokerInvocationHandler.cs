/*
 * Serves calls on a broadcast invoker proxy: each intercepted interface call becomes message data,
 * built by a delegate from the method and its arguments, and that data is sent through the
 * inherited invoke. setForgedCommand must run before any call, because every other member reads
 * the delegate it creates and would otherwise hit a null field.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	using AbstractBroadcastCommandInvoker = net.zalvevex.wellania.namedpipe.messaging.command.broadcast.AbstractBroadcastCommandInvoker;
	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using IInterceptor = Castle.DynamicProxy.IInterceptor;
	using IInvocation = Castle.DynamicProxy.IInvocation;

	public class DefaultForgedBroadcastCommandInvokerInvocationHandler : AbstractBroadcastCommandInvoker, ForgedCommandInvokerInvocationHandler, IInterceptor
	{
		private ForgedCommandInvocationDelegate invocationDelegate;

		public DefaultForgedBroadcastCommandInvokerInvocationHandler() : base()
		{
		}

		public void setForgedCommand(ForgedCommand forgedCommand)
		{
			this.invocationDelegate = new ForgedCommandInvocationDelegate(forgedCommand);
		}

		public void Intercept(IInvocation invocation)
		{
			// No return value is set on the invocation, which suits the parser's rule that
			// broadcast invokers accept only void methods.
			MessageData messageData = invocationDelegate.getInvokeMessageData(invocation.Method, invocation.Arguments);
			invoke(messageData);
		}

		protected override MessageData getCreateMessageData()
		{
			return invocationDelegate.getCreateMessageData();
		}

		public override string getType()
		{
			return invocationDelegate.ForgedCommand.Name;
		}

		protected ForgedCommandInvocationDelegate getDelegate()
		{
			return invocationDelegate;
		}
	}

}

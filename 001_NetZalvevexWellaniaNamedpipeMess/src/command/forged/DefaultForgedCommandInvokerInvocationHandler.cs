/*
 * Acts as the Castle interceptor behind an invoker proxy. Each call on the proxy is turned into
 * message data and sent through the base class's Proxy, and the reply is decoded into the call's
 * return value. setForgedCommand must be called first, because Intercept, getType and
 * getCreateMessageData all read the delegate it creates.
 */
using Castle.DynamicProxy;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class DefaultForgedCommandInvokerInvocationHandler : AbstractCommandInvoker, ForgedCommandInvokerInvocationHandler, IInterceptor
	{
		private ForgedCommandInvocationDelegate invocationDelegate;

		public virtual void setForgedCommand(ForgedCommand forgedCommand)
		{
			invocationDelegate = new ForgedCommandInvocationDelegate(forgedCommand);
		}

		public virtual void Intercept(IInvocation invocation)
		{
			MessageData invocationData = invocationDelegate.getInvokeMessageData(invocation.Method, invocation.Arguments);
			MessageData returnedData = Proxy.Invoke(invocationData);
			invocation.ReturnValue = invocationDelegate.parseReturnedMessageData(invocation.Method, returnedData);
		}

		protected override MessageData getCreateMessageData()
		{
			return invocationDelegate.getCreateMessageData();
		}

		public override String getType()
		{
			return invocationDelegate.ForgedCommand.Name;
		}
	}

}

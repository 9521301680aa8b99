/*
 * Builds proxies for broadcast invoker interfaces and records each handler it uses so that
 * connection events reach it. Every proxy routes its calls to its command's handler. When a
 * message service connects, every recorded handler creates its command on that service; when a
 * service closes, every recorded handler is told. A handler is recorded only when its proxy is
 * created, so services connected before that are not replayed to it.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	using ForgedBroadcastCommandInvoker = net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast.attribute.ForgedBroadcastCommandInvoker;
	using MessageServiceTransport = net.zalvevex.wellania.namedpipe.messaging.connection.transport.MessageServiceTransport;

	using Attribute = System.Attribute;
	using IInterceptor = Castle.DynamicProxy.IInterceptor;

	internal class ForgedBroadcastCommandFactory : AbstractForgedCommandFactory<ForgedBroadcastCommandInvokerRegistry, ForgedBroadcastCommand>
	{
		private System.Collections.Generic.IList<DefaultForgedBroadcastCommandInvokerInvocationHandler> handlers;

		public ForgedBroadcastCommandFactory(ForgedBroadcastCommandInvokerRegistry registry) : base(registry)
		{
			handlers = new System.Collections.Generic.List<DefaultForgedBroadcastCommandInvokerInvocationHandler>();
		}

		protected override object createCommandAndProxy(ForgedBroadcastCommand forgedCommand)
		{
			DefaultForgedBroadcastCommandInvokerInvocationHandler defaultForgedBroadcastCommandInvokerInvocationHandler = (DefaultForgedBroadcastCommandInvokerInvocationHandler)forgedCommand.InvocationHandler;
			// Castle DynamicProxy builds an object that implements the interface with no target
			// behind it, so every call lands in the handler's Intercept.
			object invoker = Generator.CreateInterfaceProxyWithoutTarget(forgedCommand.ForgedClass, defaultForgedBroadcastCommandInvokerInvocationHandler);
			handlers.Add(defaultForgedBroadcastCommandInvokerInvocationHandler);
			return invoker;
		}

		protected override string getName(System.Type cmdClass)
		{
			// Types without the broadcast invoker attribute give null here rather than an
			// exception.
			string name = null;
			if (Attribute.IsDefined(cmdClass, typeof(ForgedBroadcastCommandInvoker)))
			{
				name = ((ForgedBroadcastCommandInvoker)Attribute.GetCustomAttribute(cmdClass, typeof(ForgedBroadcastCommandInvoker))).Name;
			}
			return name;
		}

		public void registerNewConnectedMessageService(MessageService<MessageServiceTransport> messageService)
		{
			foreach (DefaultForgedBroadcastCommandInvokerInvocationHandler handler in handlers)
			{
				handler.createCommand(messageService);
			}
		}
		public void messageServiceClosed(MessageService<MessageServiceTransport> messageService)
		{
			foreach (DefaultForgedBroadcastCommandInvokerInvocationHandler handler in handlers)
			{
				handler.messageServiceClosed(messageService);
			}
		}
	}

}

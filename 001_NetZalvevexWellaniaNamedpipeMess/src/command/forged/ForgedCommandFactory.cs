/*
 * Builds invoker proxies. Each command's handler first creates its command on the message service.
 * Then a proxy without a target routes every call on the forged interface to that handler.
 */
using Castle.DynamicProxy;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;
using System.Reflection;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal class ForgedCommandFactory : AbstractForgedCommandFactory<ForgedCommandInvokerRegistry, ForgedCommand>
	{
		private MessageService<MessageServiceTransport> messageService;

		public ForgedCommandFactory(ForgedCommandInvokerRegistry registry, MessageService<MessageServiceTransport> messageService)
			: base(registry)
		{
			this.messageService = messageService;
		}

		protected override Object createCommandAndProxy(ForgedCommand forgedCommand)
		{
			ForgedCommandInvokerInvocationHandler handler = forgedCommand.InvocationHandler;

			// This runs here with the factory's message service, before the proxy is handed out.
			handler.createCommand(messageService);
			// With no target, every interface call reaches the handler's Intercept.
			return Generator.CreateInterfaceProxyWithoutTarget(forgedCommand.ForgedClass, handler);
		}

		protected override String getName(Type cmdClass)
		{
			// Stays null when the type lacks the ForgedCommandInvoker attribute; the base get
			// reports that case as an unknown interface.
			String name = null;
            if(Attribute.IsDefined(cmdClass, typeof(ForgedCommandInvoker)))
            {
                name = ((ForgedCommandInvoker)Attribute.GetCustomAttribute(cmdClass, typeof(ForgedCommandInvoker))).Name;
            }
            return name;
		}
	}

}

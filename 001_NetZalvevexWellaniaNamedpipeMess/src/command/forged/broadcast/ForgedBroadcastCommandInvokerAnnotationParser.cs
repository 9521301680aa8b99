/*
 * Turns an attributed interface into a broadcast command by supplying the type-specific steps of
 * the generic command scanner. It gets a handler factory from the message service context once, in
 * the constructor. For each interface it builds a handler from that interface's attribute, then
 * links the new command and its handler both ways. The suitability rules accept only interfaces,
 * and only methods that return void.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	using ForgedCommandInvalidTypeException = net.zalvevex.wellania.namedpipe.messaging.command.forged.exception.ForgedCommandInvalidTypeException;
	using MethodSignature = net.zalvevex.wellania.namedpipe.messaging.command.forged.param.MethodSignature;
	using ForgedBroadcastCommandInvoker = net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast.attribute.ForgedBroadcastCommandInvoker;

	using Attribute = System.Attribute;

	internal class ForgedBroadcastCommandInvokerAnnotationParser : AbstractForgedCommandScanner<ForgedBroadcastCommand, DefaultForgedBroadcastCommandInvokerInvocationHandler, ForgedBroadcastCommandInvokerRegistry, ForgedBroadcastCommandInvokerAnnotatedScanner>
	{
		private ForgedBroadcastCommandInvokerInvocationHandlerFactory factory;

		public ForgedBroadcastCommandInvokerAnnotationParser(MessageServiceContext context, ForgedComplexTypeRegistry complexTypeRegistry) : base(complexTypeRegistry)
		{
			this.factory = context.ForgedCommandContext.createForgedBroadcastCommandInvokerInvocationHandlerFactory();
		}

		protected override ForgedBroadcastCommandInvokerRegistry createRegistry()
		{
			return new ForgedBroadcastCommandInvokerRegistry();
		}

		protected override ForgedBroadcastCommand createForgedCommand(string name, System.Type clazz, DefaultForgedBroadcastCommandInvokerInvocationHandler invocationHandler, System.Collections.Generic.IDictionary<string, MethodSignature> methods)
		{
			ForgedBroadcastCommand cmd = new ForgedBroadcastCommand(clazz, invocationHandler, name, methods);
			// This must follow construction at once: the handler reads the command name and
			// signatures through the delegate this call creates.
			invocationHandler.setForgedCommand(cmd);
			return cmd;
		}

		protected override DefaultForgedBroadcastCommandInvokerInvocationHandler getInvocationHandler(System.Type clazz)
		{
			ForgedBroadcastCommandInvoker annotation = (ForgedBroadcastCommandInvoker)Attribute.GetCustomAttribute(clazz, typeof(ForgedBroadcastCommandInvoker));
			return factory.createForgedBroadcastCommandInvokerInvocationHandler(clazz, annotation);
		}

		protected override string getCommandName(System.Type clazz)
		{
			// Assumes the attribute is present. Without it, GetCustomAttribute returns null and
			// this property access throws NullReferenceException.
			return ((ForgedBroadcastCommandInvoker)Attribute.GetCustomAttribute(clazz, typeof(ForgedBroadcastCommandInvoker))).Name;
		}

		protected override void checkIsSuitableClass(System.Type clazz)
		{
			// Proxies are built as interface proxies without a target, and Castle DynamicProxy
			// allows those only for interfaces.
			if (!clazz.IsInterface)
			{
				throw new ForgedCommandInvalidTypeException("Cannot implement forged command invoker for class " + clazz + ", it is not an interface");
			}
		}

		protected override bool isSuitableMethod(System.Reflection.MethodInfo method)
		{
			// The broadcast handler never sets a return value on the invocation, so only methods
			// returning void qualify.
			return typeof(void).Equals(method.ReturnType);
		}
	}

}

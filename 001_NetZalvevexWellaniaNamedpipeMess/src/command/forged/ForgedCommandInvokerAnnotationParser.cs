/*
 * Reads interfaces marked ForgedCommandInvoker into ForgedCommand entries for the calling side.
 * Each command gets its own handler from the context's handler factory and is tied to it through
 * setForgedCommand. The attribute's Synchronous flag is copied into the handler's
 * ResponseRequired. Every method of the interface, and of the interfaces it extends, becomes part
 * of the signature.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal class ForgedCommandInvokerAnnotationParser : AbstractForgedCommandScanner<ForgedCommand, ForgedCommandInvokerInvocationHandler, ForgedCommandInvokerRegistry, ForgedCommandInvokerAnnotatedScanner>
	{
		private ForgedCommandInvokerInvocationHandlerFactory factory;

		public ForgedCommandInvokerAnnotationParser(MessageServiceContext context, ForgedComplexTypeRegistry complexTypeRegistry)
			: base(complexTypeRegistry)
		{
			// The factory is fetched once, in the constructor, and reused for every scanned
			// interface.
			this.factory = context.ForgedCommandContext.createForgedCommandInvokerInvocationHandlerFactory();
		}

		protected override ForgedCommandInvokerRegistry createRegistry()
		{
			return new ForgedCommandInvokerRegistry();
		}

		protected override ForgedCommand createForgedCommand(String name, Type clazz, ForgedCommandInvokerInvocationHandler invocationHandler, IDictionary<String, MethodSignature> methods)
		{
			bool synchronous = ((ForgedCommandInvoker)Attribute.GetCustomAttribute(clazz, typeof(ForgedCommandInvoker))).Synchronous;

			ForgedCommand forgedCommand = new ForgedCommand(clazz, invocationHandler, name, methods);
			// This must happen before the handler is used, because its delegate reads this
			// command.
			invocationHandler.setForgedCommand(forgedCommand);
			invocationHandler.ResponseRequired = synchronous;

			return forgedCommand;
		}

		protected override ForgedCommandInvokerInvocationHandler getInvocationHandler(Type clazz)
		{
			ForgedCommandInvoker forgedCommandInvokerAnnotation = (ForgedCommandInvoker)Attribute.GetCustomAttribute(clazz, typeof(ForgedCommandInvoker));
			return factory.createForgedCommandInvokerInvocationHandler(clazz, forgedCommandInvokerAnnotation);
		}

		protected override String getCommandName(Type clazz)
		{
			return ((ForgedCommandInvoker)Attribute.GetCustomAttribute(clazz, typeof(ForgedCommandInvoker))).Name;
		}

		protected override void checkIsSuitableClass(Type clazz)
		{
			if (!clazz.IsInterface)
			{
				throw new ForgedCommandInvalidTypeException("Cannot implement forged command invoker for class " + clazz + ", it is not an interface");
			}
		}

		protected override bool isSuitableMethod(MethodInfo method)
		{
			// Every listed method counts, so an interface with no methods at all fails
			// scanMethods.
			return true;
		}

		/// <summary>
		/// Type.GetMethods on an interface omits inherited members, so the methods of every
		/// interface from GetInterfaces are added. For B extending A, with A.Foo and B.Bar, the
		/// list holds Bar and then Foo. A name declared in two of these interfaces appears twice
		/// and makes scanMethods throw.
		/// </summary>
		protected override List<MethodInfo> getMethods(Type clazz)
		{
			List<MethodInfo> methods = new List<MethodInfo>();
			methods.AddRange(clazz.GetMethods());

			Type[] interfaces = clazz.GetInterfaces();
			foreach (Type iface in interfaces)
			{
				methods.AddRange(iface.GetMethods());
			}

			return methods;
		}
	}

}

/*
 * Reads classes marked ForgedCommandInvokeable into ForgedCommand entries for the receiving side.
 * Only methods carrying ForgedCommandMethod become part of the signature. The command gets no
 * handler, because such commands are run by ForgedCommandInvokeable on a local instance rather
 * than sent through a proxy.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal class ForgedCommandInvokeableAnnotationParser : AbstractForgedCommandScanner<ForgedCommand, ForgedCommandInvokerInvocationHandler, ForgedCommandInvokeableRegistry, ForgedCommandInvokeableAnnotatedScanner>
	{
		public ForgedCommandInvokeableAnnotationParser(ForgedComplexTypeRegistry complexTypeRegistry)
			: base(complexTypeRegistry)
		{
		}

		protected override ForgedCommandInvokeableRegistry createRegistry()
		{
			return new ForgedCommandInvokeableRegistry();
		}

		protected override ForgedCommand createForgedCommand(String name, Type clazz, ForgedCommandInvokerInvocationHandler invocationHandler, IDictionary<String, MethodSignature> methods)
		{
			return new ForgedCommand(clazz, invocationHandler, name, methods);
		}

		protected override ForgedCommandInvokerInvocationHandler getInvocationHandler(Type clazz)
		{
			// Null is stored as the command's handler; ForgedCommandInvokeable never reads it.
			return null;
		}

		protected override String getCommandName(Type clazz)
		{
			return ((attribute.ForgedCommandInvokeable)Attribute.GetCustomAttribute(clazz, typeof(attribute.ForgedCommandInvokeable))).Name;
		}

		protected override void checkIsSuitableClass(Type clazz)
		{
			// Interfaces and enums are rejected because ForgedCommandInvokeableFactory later
			// creates a target instance from the type.
			if (clazz.IsInterface || clazz.IsEnum)
			{
				throw new ForgedCommandInvalidTypeException("Cannot implement forged command invokeable for class " + clazz + ", it is not an class");
			}
		}

		protected override bool isSuitableMethod(MethodInfo method)
		{
			// Methods without the attribute are skipped, so a class with none fails scanMethods
			// and is recorded as invalid.
			return Attribute.IsDefined(method, typeof(ForgedCommandMethod));
		}
	}

}

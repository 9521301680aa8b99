/*
 * Builds forged command descriptions from attributed types and records them in a registry. parse
 * asks the subclass for the name, checks the type, and reads a signature for each selected method
 * through scanMethods. It then gets a handler and creates the command. Any exception after the
 * name is read is logged and stored as an invalid entry under that name instead. Subclasses decide
 * which types and methods qualify, which methods are listed, and how the command and its handler
 * are made.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal abstract class AbstractForgedCommandScanner<T, HandlerType, RegistryType, ScannerType> : AbstractForgedAnnotationParser<RegistryType, ScannerType, T, Exception> where T : ForgedCommand where HandlerType : ForgedCommandInvokerInvocationHandler where RegistryType : ForgedTypeRegistry<T, Exception> where ScannerType : ForgedAnnotatedScanner
	{
		private static ILogger log = LoggerFactory.GetLogger("net.zalvevex.wellania.namedpipe.messaging.command.forged.AbstractForgedCommandScanner");

		private ForgedComplexTypeRegistry complexTypeRegistry;

		public AbstractForgedCommandScanner(ForgedComplexTypeRegistry complexTypeRegistry)
		{
			this.complexTypeRegistry = complexTypeRegistry;
		}

		protected abstract T createForgedCommand(String name, Type clazz, HandlerType invocationHandler, IDictionary<String, MethodSignature> methods);

		protected abstract String getCommandName(Type clazz);

		protected abstract void checkIsSuitableClass(Type clazz);

		protected abstract bool isSuitableMethod(MethodInfo method);

		protected override void parse(Type clazz, RegistryType registry)
		{
			// The name is read outside the try, so the failure record below can still be keyed by
			// it.
			String name = getCommandName(clazz);
			try
			{
				checkIsSuitableClass(clazz);
				IDictionary<String, MethodSignature> signature = scanMethods(clazz);
				HandlerType invocationHandler = getInvocationHandler(clazz);

				T forgedCommand = createForgedCommand(name, clazz, invocationHandler, signature);
				registry.register(forgedCommand);
			}
			catch (Exception e)
			{
				log.Warn("Error forging command: name=" + name + ", class=" + clazz.Name, e);
				registry.registerInvalid(name, new ForgedCommandException("Error forging command", e));
			}
		}

		protected abstract HandlerType getInvocationHandler(Type clazz);

		protected IDictionary<String, MethodSignature> scanMethods(Type clazz)
		{
			IDictionary<String, MethodSignature> signature = new Dictionary<String, MethodSignature>();

			int mcount = 0;
			{
				IEnumerable<MethodInfo> methods = getMethods(clazz);
				foreach (MethodInfo method in methods)
				{
					if (!isSuitableMethod(method))
					{
						continue;
					}

					// There is one part per parameter, in declaration order; for Foo(int a, string
					// b) the parts get the keys "0" and "1".
					MethodSignaturePart[] ms = new MethodSignaturePart[method.GetParameters().Length];

					int i = 0;
					{
						ParameterInfo[] parameters = method.GetParameters();
						foreach (ParameterInfo param in parameters)
						{
							Type paramType = param.ParameterType;
							Type paramGenericType = getGenericClass(paramType);

							String nameKey = Convert.ToString(i, CultureInfo.InvariantCulture);
							MethodSignaturePart mp = getMethodSignaturePart(paramType, paramGenericType, nameKey, complexTypeRegistry);
							ms[i] = mp;
							++i;
						}
					}

					Type returnedType = method.ReturnType;
					MethodSignaturePart returnedMp = null;
					// Void methods keep a null return part, which ForgedCommandInvocationDelegate
					// reads as having nothing to return.
					if (!typeof(void).Equals(returnedType))
					{
						Type returnedGenericType = getGenericClass(returnedType);
						returnedMp = getMethodSignaturePart(returnedType, returnedGenericType, ForgedCommand.RETURNED_KEY, complexTypeRegistry);
					}

					MethodSignature msig = new MethodSignature(returnedMp, ms);
					// Signatures are keyed by method name alone, so a second method with the same
					// name, such as an overload, makes Add throw, and parse then records the type
					// as invalid.
					signature.Add(method.Name, msig);
					++mcount;
				}
			}

			// A type with no selected methods is treated as an error, not as an empty command.
			if (mcount <= 0)
			{
				throw new ForgedCommandClassNoSuitableMethodsException("Forged command class (" + clazz + ") has no suitable methods. If this is an invokeable, did you annotate the required methods with @ForgedCommandInvokeableMethod?");
			}

			return signature;
		}

		/// <summary>
		/// By default this lists only what Type.GetMethods returns for the type; the invoker parser
		/// widens the list for interfaces.
		/// </summary>
		protected virtual List<MethodInfo> getMethods(Type clazz)
		{
			List<MethodInfo> methods = new List<MethodInfo>();
			methods.AddRange(clazz.GetMethods());
			return methods;
		}
	}
}

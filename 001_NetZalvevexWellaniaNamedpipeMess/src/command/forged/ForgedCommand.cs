/*
 * Holds what was read from one forged type: its class, its name, an optional handler, and its
 * method signatures keyed by method name.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.param;
using System;
using System.Collections;
using System.Collections.Generic;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class ForgedCommand : ForgedType
	{
		/// <summary>
		/// These message keys are shared by both sides: the method name travels under
		/// METHOD_NAME_KEY and a return value under RETURNED_KEY.
		/// </summary>
		public static String METHOD_NAME_KEY = "M";
		public static String RETURNED_KEY = "R";

		public Type ForgedClass { get; private set; }
		public ForgedCommandInvokerInvocationHandler InvocationHandler { get; private set; }
		public String Name { get; private set; }

		private IDictionary<String, MethodSignature> methods;

		public ForgedCommand(Type commandClass, ForgedCommandInvokerInvocationHandler invocationHandler, String name, IDictionary<String, MethodSignature> methods)
		{
			this.ForgedClass = commandClass;
			this.InvocationHandler = invocationHandler;
			this.Name = name;
			this.methods = methods;
		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public MethodSignature getMethod(String name)
		{
			MethodSignature method;
			methods.TryGetValue(name, out method);
			return method;
		}
	}

}

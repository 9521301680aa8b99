/*
 * Attribute that names an interface as a broadcast command invoker and picks the handler class the
 * handler factory instantiates for its proxy.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast.attribute
{
	using System;

	[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
	public class ForgedBroadcastCommandInvoker : System.Attribute
	{
		private Type invocationHandlerClass;

		public string Name {get; private set;}

		public ForgedBroadcastCommandInvoker(string name)
		{
			this.Name = name;
			// This is only the default; an attribute usage can override it through the
			// InvocationHandlerClass named argument.
			this.invocationHandlerClass = typeof(DefaultForgedBroadcastCommandInvokerInvocationHandler);
		}

		public virtual Type InvocationHandlerClass
		{
			get
			{
				return invocationHandlerClass;
			}
			set
			{
				this.invocationHandlerClass = value;
			}
		}
	}

}

/*
 * Attribute that marks an interface as a forged command invoker. It holds the command name, a
 * synchronous flag and the handler class that serves the interface's calls.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute
{
	using System;

	[AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
	public class ForgedCommandInvoker : System.Attribute
	{
		private Type invocationHandlerClass;

		public string Name {get; private set;}
		public bool Synchronous {get; private set;}

		public ForgedCommandInvoker(string name, bool synchronous)
		{
			this.Name = name;
			this.Synchronous = synchronous;
			// This is only the default handler class; an attribute usage can replace it through
			// the InvocationHandlerClass named argument.
			this.invocationHandlerClass = typeof(DefaultForgedCommandInvokerInvocationHandler);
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

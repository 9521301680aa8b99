/*
 * Turns the valid commands held in a registry into proxy objects keyed by command name, and hands
 * them out by interface type. createCommands must run once before get. It walks the registry and
 * stores the proxy each subclass builds for every command. get maps the requested type to a name
 * through the subclass's getName and looks that name up. If no proxy is found, it reports the
 * failure the registry recorded for that name instead.
 */
using Castle.DynamicProxy;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.exception;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;
using System.Collections.Generic;
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public abstract class AbstractForgedCommandRegistry<T> : AbstractForgedRegistry<T, Exception> where T : ForgedCommand
	{
	}

	internal abstract class AbstractForgedCommandFactory<T, K> where T : AbstractForgedCommandRegistry<K> where K : ForgedCommand
	{
		/// <summary>
		/// Subclasses build their proxies with this generator; each factory has its own.
		/// </summary>
		protected ProxyGenerator Generator { get; private set; }

		private T registry;
		private IDictionary<String, Object> forgedCommandInvokerProxies;

		public AbstractForgedCommandFactory(T registry)
		{
			this.registry = registry;
			this.Generator = new ProxyGenerator();
			forgedCommandInvokerProxies = new Dictionary<String, Object>();
		}

		public void createCommands()
		{
			foreach (K command in this.registry.getAll())
			{
				Object commandProxy = createCommandAndProxy(command);
				// Dictionary.Add throws on a repeated name, so a second createCommands call, or
				// two commands sharing one name, fails here.
				forgedCommandInvokerProxies.Add(command.Name, commandProxy);
			}
		}

		protected abstract Object createCommandAndProxy(K forgedCommand);

		protected abstract String getName(Type cmdClass);

		public CmdClass get<CmdClass>()
		{
            Type clazz = typeof(CmdClass);
			String name = getName(clazz);

			// Each failure path sets e and falls through to the single wrapped throw at the end,
			// so get either returns a proxy or throws ForgedCommandException.
			Exception e = null;
			if (!clazz.IsInterface)
			{
				e = new ArgumentException("Forged command invokers must be interfaces: " + clazz);
			}
			else if (name != null)
			{

				if (forgedCommandInvokerProxies.ContainsKey(name))
				{
					return (CmdClass)forgedCommandInvokerProxies[name];
				}
				else if (registry.containsInvalid(name))
				{
					e = registry.getInvalid(name);
				}
				else
				{
					e = new ArgumentException("Invalid forged command invoker interface " + clazz);
				}
			}
			else
			{
				e = new ArgumentException("Unknown forged command invoker interface " + clazz + ". Did you forget to annotate it with @ForgedCommandInvoker?");
			}

			throw new ForgedCommandException("Error obtaining forged command", e);
		}
	}
}

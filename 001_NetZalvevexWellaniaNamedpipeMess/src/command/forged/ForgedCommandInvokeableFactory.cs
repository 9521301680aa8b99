/*
 * Builds one invokeable per registered command, each with a fresh target instance, and serves them
 * by name. createCommands must run before get. A target that cannot be created becomes a
 * MalformedCommandInvokeable carrying the error. Names the registry recorded as invalid are
 * wrapped the same way.
 */
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using System;
using System.Collections;
using System.Collections.Generic;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{

	internal class ForgedCommandInvokeableFactory
	{
		private ForgedCommandInvokeableRegistry registry;
		private ForgedCommandContext context;
		private IDictionary<String, CommandInvokeable> forgedCommandInvokeables;

		public ForgedCommandInvokeableFactory(ForgedCommandInvokeableRegistry registry, ForgedCommandContext context)
		{
			this.registry = registry;
			this.context = context;
			forgedCommandInvokeables = new Dictionary<String, CommandInvokeable>();
		}

		public void createCommands()
		{
			ForgedCommandInvokeableTargetFactory invokeableFactory = context.createForgedCommandInvokeableTargetFactory();

			foreach (ForgedCommand command in registry.getAll())
			{
				CommandInvokeable invokeable;
				try
				{
					Object invokeableTarget = invokeableFactory.createInvokeableTarget(command.ForgedClass);
					invokeable = new ForgedCommandInvokeable(command, invokeableTarget);
				}
				catch (Exception e)
				{
					invokeable = new MalformedCommandInvokeable(command.Name, e);
				}

				// Add throws on a repeated name, so a second createCommands call throws.
				forgedCommandInvokeables.Add(command.Name, invokeable);
			}
		}

		public CommandInvokeable get(String name)
		{
			CommandInvokeable invokeable = null;

			if (forgedCommandInvokeables.ContainsKey(name))
			{
				invokeable = forgedCommandInvokeables[name];
			}
			else if (registry.containsInvalid(name))
			{
				// A new wrapper is made on each lookup of an invalid name.
				invokeable = new MalformedCommandInvokeable(name, registry.getInvalid(name));
			}

			// Returns null when the name was neither built nor recorded as invalid.
			return invokeable;
		}
	}

}

/*
 * Creates invokeable targets through the type's public parameterless constructor, so a type
 * without one fails here.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	public class DefaultForgedCommandInvokeableTargetFactory : ForgedCommandInvokeableTargetFactory
	{
		public virtual Object createInvokeableTarget(Type clazz)
		{
			return Activator.CreateInstance(clazz);
		}
	}

}

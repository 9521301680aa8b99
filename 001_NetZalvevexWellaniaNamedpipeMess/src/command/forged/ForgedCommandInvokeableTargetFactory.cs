namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    using System;

    /// <summary>
    /// ForgedCommandInvokeableTargetFactory -- Factory class that creates invokeable targets
    /// given a type 
    /// </summary>
	public interface ForgedCommandInvokeableTargetFactory
	{
        /// <summary>
        /// Creates an invokeable target
        /// </summary>
		object createInvokeableTarget(Type type);
	}
}

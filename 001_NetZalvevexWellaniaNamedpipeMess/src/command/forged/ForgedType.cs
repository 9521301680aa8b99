namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    using System;

    /// <summary>
    /// ForgedType -- Interface of a forged command class
    /// </summary>
    public interface ForgedType
    {
        /// <summary>
        /// The class the forged command was declared on.
        /// </summary>
        Type ForgedClass { get; }
    }
}

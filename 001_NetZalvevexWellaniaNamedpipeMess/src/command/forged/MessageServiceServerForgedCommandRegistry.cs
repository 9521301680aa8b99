/*
 * Server-side bundle pairing the broadcast command invoker registry with the registry bundle from
 * the ordinary scan. The setters are private, so both references are fixed at construction.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    /// <summary>
    /// Holds forged commands and complex type invokers used by the <see cref="MessageServiceServer"/>.
    /// </summary>
    internal class MessageServiceServerForgedCommandRegistry
    {
        public ForgedBroadcastCommandInvokerRegistry ForgedBroadcastCommandInvokerRegistry { get; private set; }
        /// <summary>
        /// Holds the whole MessageServiceForgedCommandRegistry, complex types and invokeables
        /// included, not only invokers.
        /// </summary>
        public MessageServiceForgedCommandRegistry ForgedCommandInvokerRegistry { get; private set; }

        public MessageServiceServerForgedCommandRegistry(
            ForgedBroadcastCommandInvokerRegistry forgedBroadcastCommandInvokerRegistry,
            MessageServiceForgedCommandRegistry forgedCommandInvokerRegistry)
        {
            ForgedBroadcastCommandInvokerRegistry = forgedBroadcastCommandInvokerRegistry;
            ForgedCommandInvokerRegistry = forgedCommandInvokerRegistry;
        }
    }
}

/*
 * Adds broadcast command invokers to the ordinary forged command scan, producing the registry
 * bundle the server uses.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    /// <summary>
    /// Scans assemblies for forge commands and complex types
    /// </summary>
    internal class MessageServiceServerForgedCommandScanner
    {
        private ServerMessageServiceContext context;

        public MessageServiceServerForgedCommandScanner(ServerMessageServiceContext context)
        {
            this.context = context;
        }

        public MessageServiceServerForgedCommandRegistry scan()
        {
            // The server context is passed where a MessageServiceContext is expected. The ordinary
            // scan must run first, because its complex type registry is needed below.
            var messageServiceForgedCommandRegistry = new MessageServiceForgedCommandScanner(context).scan();
            var complexTypeRegistry = messageServiceForgedCommandRegistry.ForgedComplexTypeRegistry;
            // Broadcast invokers reuse the same complex type registry. Complex types are therefore
            // parsed once and shared across all server-side registries.
            var broadcastCommandInvokerRegistry = new ForgedBroadcastCommandInvokerAnnotationParser(
                    context,
                    complexTypeRegistry)
                .parse(new ForgedBroadcastCommandInvokerAnnotatedScanner());

            return new MessageServiceServerForgedCommandRegistry(
                broadcastCommandInvokerRegistry,
                messageServiceForgedCommandRegistry);
        }
    }
}

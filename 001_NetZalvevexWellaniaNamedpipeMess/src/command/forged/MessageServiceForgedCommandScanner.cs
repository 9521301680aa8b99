/*
 * Builds a MessageServiceForgedCommandRegistry by running three annotation parsers, each over its
 * matching annotated scanner, and packaging their results.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    /// <summary>
    /// Scans assemblies for forge commands and complex types
    /// </summary>
    internal class MessageServiceForgedCommandScanner
    {
        private MessageServiceContext context;

        public MessageServiceForgedCommandScanner(MessageServiceContext context)
        {
            this.context = context;
        }

        public MessageServiceForgedCommandRegistry scan()
        {
            // Complex types must be parsed first, because both command parsers below receive this
            // registry to resolve complex parameter types.
            var complexTypeRegistry = new ForgedComplexTypeAnnotationParser()
                .parse(new ForgedComplexTypeAnnotatedScanner());
            // Only the invoker parser is given the service context.
            var commandInvokerRegistry = new ForgedCommandInvokerAnnotationParser(context, complexTypeRegistry)
                .parse(new ForgedCommandInvokerAnnotatedScanner());
            var commandInvokeableRegistry = new ForgedCommandInvokeableAnnotationParser(complexTypeRegistry)
                .parse(new ForgedCommandInvokeableAnnotatedScanner());

            return new MessageServiceForgedCommandRegistry(
                complexTypeRegistry,
                commandInvokerRegistry,
                commandInvokeableRegistry);
        }
    }
}

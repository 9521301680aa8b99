/*
 * Bundles the three registries produced by one scan: complex types, command invokers and command
 * invokeables. The setters are private, so each reference is fixed once the constructor has run.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
    /// <summary>
    /// Holds forged commands and complex type registries used by the <see cref="MessageService"/>.
    /// </summary>
    public class MessageServiceForgedCommandRegistry
    {
        public ForgedComplexTypeRegistry ForgedComplexTypeRegistry { get; private set; }
        public ForgedCommandInvokerRegistry ForgedCommandInvokerRegistry { get; private set; }
        public ForgedCommandInvokeableRegistry ForgedCommandInvokeableRegistry { get; private set; }


        /// <summary>
        /// Arguments are stored exactly as given, with no null check.
        /// </summary>
        public MessageServiceForgedCommandRegistry(
            ForgedComplexTypeRegistry forgedComplexTypeRegistry,
            ForgedCommandInvokerRegistry forgedCommandInvokerRegistry,
            ForgedCommandInvokeableRegistry forgedCommandInvokeableRegistry)
        {
            ForgedComplexTypeRegistry = forgedComplexTypeRegistry;
            ForgedCommandInvokerRegistry = forgedCommandInvokerRegistry;
            ForgedCommandInvokeableRegistry = forgedCommandInvokeableRegistry;
        }
    }
}

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using MessageServiceForgedCommandRegistry = command.forged.MessageServiceForgedCommandRegistry;

    /// <summary>
    /// ForgedCommandRegistryFactory -- factory for the registry of forged commands
    /// </summary>
    public interface ForgedCommandRegistryFactory
    {
        /// <summary>
        /// Each call returns a registry; whether it is new or shared depends on the implementation.
        /// </summary>
        MessageServiceForgedCommandRegistry Create();
    }
}

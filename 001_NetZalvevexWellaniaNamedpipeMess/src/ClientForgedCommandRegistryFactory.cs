/*
 * Create delegates to a scanner built once in the constructor from the client context, so each
 * call scans again rather than returning a registry cached here.
 */
namespace net.zalvevex.wellania.namedpipe.messaging
{
    using command.forged;

    class ClientForgedCommandRegistryFactory : ForgedCommandRegistryFactory
    {
        private MessageServiceForgedCommandScanner scanner;

        public ClientForgedCommandRegistryFactory(ClientMessageServiceContext context)
        {
        this.scanner = new MessageServiceForgedCommandScanner(context);
        }

        public MessageServiceForgedCommandRegistry Create()
        {
            return scanner.scan();
        }
    }
}

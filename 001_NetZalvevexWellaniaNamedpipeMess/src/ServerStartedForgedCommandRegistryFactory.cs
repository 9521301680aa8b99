/*
 * Supplies a forged command registry that was created before this factory and returns that same
 * instance from every Create call instead of building a new one.
 */
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class ServerStartedForgedCommandRegistryFactory : ForgedCommandRegistryFactory
    {

        private MessageServiceForgedCommandRegistry forgedCommandRegistry;

        public ServerStartedForgedCommandRegistryFactory(MessageServiceForgedCommandRegistry forgedCommandRegistry)
        {
            this.forgedCommandRegistry = forgedCommandRegistry;
        }

        public MessageServiceForgedCommandRegistry Create()
        {
            return forgedCommandRegistry;
        }
    }
}

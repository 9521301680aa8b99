/*
 * Base for messageables that receive data operations. The only behaviour it fixes is pairing each
 * instance with a DataSyncProxy when a message service asks for a proxy. Receiving data, proxy
 * handling and the type name are left to subclasses.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging.proxy
{
    internal abstract class AbstractDataMessageable : DataMessageable
    {
        public Proxy createProxy(MessageService<MessageServiceTransport> messageService, string proxyId)
        {
            return new DataSyncProxy(messageService, proxyId, this);
        }

        public abstract string getType();

        public abstract void proxyDestroyed();

        public abstract void receiveData(Operation operation, MessageData data);

        public abstract void setProxy(Proxy proxy);
    }
}

/*
 * Base for handshake verifiers. It only stores the transport that the handshake belongs to, and
 * leaves verify, which reads and writes the handshake on the given streams, to subclasses.
 */
using net.zalvevex.wellania.namedpipe.messaging.logging;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.exception;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractConnectionVerifier<T> : ConnectionVerifier<T> where T : Transport
    {
        public T Transport
        {
            get;
            private set;
        }

        public AbstractConnectionVerifier(T transport)
        {
            this.Transport = transport;
        }
        public abstract void verify(System.IO.Stream inputStream, System.IO.Stream outputStream);
    }
}

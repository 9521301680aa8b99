/*
 * Client connection context built from a single stream that serves as both input and output. Both
 * getters return the same object, so closing it closes both. close logs an IOException instead of
 * throwing it.
 */
using System.Net.Sockets;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.logging;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public class TcpIpClientConnectionTransportContext : ClientConnectionTransportContext
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(TcpIpClientConnectionTransportContext));
        private Stream stream;

        public TcpIpClientConnectionTransportContext(Stream stream)
        {
            this.stream = stream;
        }

        public Stream getInputStream()
        {
            return this.stream;
        }

        public Stream getOutputStream()
        {
            return this.stream;
        }

        public void close()
        {
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch (IOException e)
                {
                    log.Error("Error closing tcpClient", e);
                }
            }
        }
    }
}

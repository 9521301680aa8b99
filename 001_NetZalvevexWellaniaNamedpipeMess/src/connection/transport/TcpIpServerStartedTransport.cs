/*
 * Server-started transport for the TCP/IP server transport. It adds nothing to its base class
 * except that its constructor requires a TcpIpServerTransport.
 */
using net.zalvevex.wellania.namedpipe.messaging.exception;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public class TcpIpServerStartedTransport : AbstractServerStartedTransport
    {
        public TcpIpServerStartedTransport(string serverName, TcpIpServerTransport serverTransport, int connectionId, ServerMessageServiceContext ctx) : base(serverName, serverTransport, connectionId, ctx)
        {
          
        }
    }
}

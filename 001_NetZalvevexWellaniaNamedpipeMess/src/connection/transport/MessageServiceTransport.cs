/*
 * Extends Transport with reconnection, separate input and output streams, and a nullable
 * connection id plus a server name.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    using System;
    using System.IO;

    /// <summary>
    /// MessageServiceTransport -- Message Service transport interface
    /// </summary>
    public interface MessageServiceTransport : Transport
    {
        void reconnect();
        Stream getOutputStream();
        Stream getInputStream();
        /// <summary>
        /// Takes a nullable id, the same type that ConnectionId exposes.
        /// </summary>
        void setConnectionId(int? connectionId);
        Nullable<int> ConnectionId { get; }
        string ServerName { get; }
    }
}

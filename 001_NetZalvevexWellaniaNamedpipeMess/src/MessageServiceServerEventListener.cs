namespace net.zalvevex.wellania.namedpipe.messaging
{
    using System;

    /// <summary>
    /// MessageServiceServerEventListener -- Receives the life cycle events of a MessageServiceServer
    /// </summary>
    public interface MessageServiceServerEventListener
    {
        /// <summary>
        /// Called per new client so each connection gets its own listener.
        /// </summary>
        MessageServiceEventListener getEventListenerForNewConnection();
        void serverReadyForConnections();
        /// <summary>
        /// Failure of the server's own listening transport, as distinct from a single client
        /// failing.
        /// </summary>
        void serverConnectionFailed(Exception e);
        void newClientConnectionFailed(Exception e);
        void serverClosed();
    }
}

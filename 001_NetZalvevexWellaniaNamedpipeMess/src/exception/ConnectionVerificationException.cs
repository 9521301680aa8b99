using net.zalvevex.wellania.namedpipe.messaging.connection;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    /**
     * Thrown if the invocation of {@link HandshakeHandler#verifyClientConnection(String)} by
     * {@link NamedPipeServerMessageService} fails, usually due to {@link VerifyingHandshakeHandler#confirmedClientId(String)}
     * failing with a {@link InvalidConnectionIdException}.
     *
     */
    public class ConnectionVerificationException : Exception
    {
        /// <summary>
        /// Null when the exception is built from the string constructor.
        /// </summary>
        public ConnectionRejectedResponse Response { get; private set; }

        /// <summary>
        /// message must not be null, because ToString is called on it before the base constructor
        /// runs.
        /// </summary>
        public ConnectionVerificationException(ConnectionRejectedResponse message) : base(message.ToString())
        {
            this.Response = message;
        }

        public ConnectionVerificationException(String message) : base(message) { }
    }
}

using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    /**
     * Thrown if an ID passed to a {@link VerifyingHandshakeHandler} is not the expected new connection ID. Originally
     * thrown by {@link VerifyingHandshakeHandler#confirmedClientId(String)}
     *
     */
    public class InvalidConnectionIdException : Exception
    {
        public InvalidConnectionIdException(string message) : base(message) { }
    }
}

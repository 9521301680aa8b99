/*
 * Exception for failed new client connections, built from a message and optionally a wrapped inner
 * cause.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    public class NewClientConnectionFailedException : Exception
    {
        public NewClientConnectionFailedException(string message) : base(message) { }
        public NewClientConnectionFailedException(string message, Exception cause) : base(message, cause) { }
    }
}

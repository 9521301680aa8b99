/*
 * Exception that repairConnection catches in order to log and report a broken transport; takes a
 * message and an optional cause.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    public class TransportUnavailableException : Exception
    {
        public TransportUnavailableException(string message) :base(message) { }

        public TransportUnavailableException(string message, Exception cause) : base(message, cause) { }
    }
}

/*
 * Base exception for messaging errors; CommandInvokeException derives from it, and a cause can be
 * wrapped.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    public class MessageException : Exception
    {
        public MessageException(string message) : base(message) { }
        public MessageException(string message, Exception cause) : base(message, cause) { }
    }
}

/*
 * Exception with only a message and no inner-cause constructor.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    public class MessageDeliveryException : Exception
    {
        public MessageDeliveryException(string message) : base(message) { }
    }
}

using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    /**
     * This exception is thrown when the message queue can not provide messages
     * because it has been closed either because of shutdown or other error.
     */

    class QueueClosedException : Exception
    {

        public QueueClosedException() { }
        public QueueClosedException(string message) : base(message) { }
        public QueueClosedException(string message, Exception innerException) :base(message, innerException) { }

    }
}

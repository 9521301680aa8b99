using System;

namespace net.zalvevex.wellania.namedpipe.messaging.exception
{
    /**
     * When the service is in shutdown state, any messages sent
     * that don't match the self-destruct messages.
     */
    public class SendErrorAfterShutdownException : Exception
    {
        /// <summary>
        /// Carries no message. The type alone signals a send refused during shutdown.
        /// </summary>
        public SendErrorAfterShutdownException() { }
    }
}

/*
 * Holds client settings on top of the shared service context: a connect timeout and the
 * acknowledgement mode that ClientTransportFactory copies into its connection properties.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class ClientMessageServiceContext : AbstractMessageServiceContext
    {
        public TimeSpan ConnectTimeout { get; set; }

        public AcknowledgementMode AcknowledgementMode { get; set; }

        public ClientMessageServiceContext()
            : base()
        {
            // Minus one millisecond is the same value as Timeout.InfiniteTimeSpan.
            ConnectTimeout = TimeSpan.FromMilliseconds(-1);
            // Overrides the SINGULAR default that ConnectionProperties sets for itself, so a
            // client built from a fresh context asks for BOOKMARK acknowledgement.
            AcknowledgementMode = AcknowledgementMode.BOOKMARK;
        }
    }
}

/*
 * Holds the settings a message service reads when it is built; for example the service passes
 * IdleTimeout to its sender and AckInterval to its receiver. The constructor fills in defaults,
 * and the properties it does not touch (TransportUri, MessageServiceName, CommandInvokersContext)
 * stay null until a caller sets them.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.command;

using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public abstract class AbstractMessageServiceContext : MessageServiceContext
    {
        public string TransportUri { get; set; }
        public string MessageServiceName { get; set; }
        public int MaxConnectAttempts { get; set; }
        public int ConnectRetryInterval { get; set; }
        public CommandInvokersContext<CommandInvoker> CommandInvokersContext { get; set; }
        public ForgedCommandContext ForgedCommandContext { get; set; }
        public int IdleTimeout { get; set; }
        public int AckInterval { get; set; }

        /// <summary>
        /// These are only starting values; a subclass or caller that assigns a property afterwards
        /// replaces the default.
        /// </summary>
        public AbstractMessageServiceContext()
        {
            MaxConnectAttempts = 3;
            ConnectRetryInterval = 500;
            ForgedCommandContext = new DefaultForgedCommandContext();
            IdleTimeout = 5;
            AckInterval = 10;
        }
    }
}

/*
 * Base for managing one connection over a transport. The constructor creates a single Connection
 * from the protocol context, and start builds it over the transport's current streams.
 * repairConnection reconnects the transport and rebuilds the same Connection over the new streams.
 * When repair hits an IOException or TransportUnavailableException, it logs the error, tells the
 * message service on a separate thread and returns false. close runs prepareForClose, closes the
 * Connection, then closes the transport.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using System.IO;
using System.Linq;
using System.Threading;

namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    /**
     * Manages the Client side connection of an {@link NamedPipeClientMessageService}.
     *
     */
    public abstract class AbstractConnectionManager : ConnectionManager, Closeable
    {

        private static ILogger log = LoggerFactory.GetLogger(typeof(AbstractConnectionManager));

        private MessageService<MessageServiceTransport> messageService;
        public MessageServiceTransport Transport { get; private set; }
        public Connection Connection { get; private set; }

        public AbstractConnectionManager(MessageService<MessageServiceTransport> messageService, MessageServiceTransport transport, MessageProtocolContext protocolContext)
        {
            this.messageService = messageService;
            this.Transport = transport;
            // Connection is assigned only here, so the same object is rebuilt on every start and
            // repair.
            Connection = new Connection(this, protocolContext);
        }

        /*
         * (non-Javadoc)
         * @see net.zalvevex.wellania.namedpipe.messaging.connection.ConnectionManager#start()
         */
        public virtual void start()
        {
            log.Info("Starting");
            // Subclasses override start to prepare the transport first; the client connects before
            // this runs.
            Connection.buildConnection(Transport.getInputStream(), Transport.getOutputStream());
        }

        /*
         * (non-Javadoc)
         * @see net.zalvevex.wellania.namedpipe.messaging.connection.ConnectionManager#repairConnection()
         */
        public bool repairConnection()
        {
            bool success = false;
            try
            {
                log.Info("Repairing connection");
                // Streams are fetched after reconnect, so the rebuilt connection uses what the
                // transport holds after reconnecting.
                Transport.reconnect();
                Connection.buildConnection(Transport.getInputStream(), Transport.getOutputStream());
                // Any exception other than the two caught below, from any of these steps, leaves
                // the method without notifying the service.
                new HealthChecker(messageService).perform();

                success = true;
            }
            catch (IOException e)
            {
                log.Error("Error repairing connection", e);
                notifyTransportBroken();
            }
            catch (TransportUnavailableException e)
            {
                log.Error("Error repairing connection", e);
                notifyTransportBroken();
            }
            return success;
        }
        /*
         * (non-Javadoc)
         * @see net.zalvevex.wellania.namedpipe.messaging.connection.ConnectionManager#connectionTerminatedDuringClose()
         */
        public void connectionTerminatedDuringClose()
        {
            // The service callback runs on a new thread, so this returns without waiting for it.
            new Thread(() =>
            {
                messageService.transportBrokenWhileClosing();
            }).Start();
        }

        /*
         * Notify the {@link NamedPipeServerMessageService} that the connection has gone down.
         */
        private void notifyTransportBroken()
        {
            Thread thread = new Thread(notifyTransportBrokenRun);
            thread.Start();
        }

        private void notifyTransportBrokenRun()
        {
            messageService.transportBroken();
        }


        /**
         * Forward from messageService.close() and proxy.close()
         */
        public void prepareForClose()
        {
            Connection.prepareForClose();
        }

        /*
         * (non-Javadoc)
         * @see net.zalvevex.wellania.namedpipe.messaging.message.io.Closeable#close()
         */
        public void close()
        {
            log.Info("Closing");
            prepareForClose();
            Connection.close();
            // Only IOException from the transport is caught, so close still reaches the final log
            // line; other exceptions escape after the Connection is already closed.
            try
            {
                Transport.close();
            }
            catch (IOException e)
            {
                log.Warn("Error closing transport", e);
            }
            log.Info("Closed");
        }
    }
}

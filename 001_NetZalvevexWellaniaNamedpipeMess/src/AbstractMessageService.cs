using System;
using System.Collections.Generic;
using System.Threading;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using command;
    using connection;
    using connection.transport;
    using exception;
    using logging;
    using proxy;
    using message.io;
    using Command = proxy.CommandInvoker;

    /// <summary>
    /// Base for one side of a connection: owns the connection manager, sender, receiver, registry,
    /// proxies and invoke queue, and drives their start, orderly close and crash handling.
    /// </summary>
    public abstract class AbstractMessageService<T> : MessageService<MessageServiceTransport>
        where T : MessageServiceTransport
    {
        protected abstract ConnectionManager createNew(T transport, MessageProtocolContext protocolContext);
        protected abstract String getEndPointName();

        protected ConnectionManager ConnectionManager { get; private set; }
        public IMessageSender MessageSender { get { return _messageSender; } }
        public MessageRegistry MessageRegistry { get; private set; }
        public CommandInvokeQueue CommandInvokeQueue { get; private set; }

        private MessageServiceEventListener messageServiceEventListener;
        private MessageServiceCommandFactory commandFactory;
        private MessageProtocolContext protocolContext;
        private TransportFactory<T> transportFactory;
        private MessageSender _messageSender;
        private MessageReceiver messageReceiver;
        private IEnumerable<AncillaryService> ancillaryServices;
        private ProxyFactory proxyFactory;
        private bool closed = true;
        private bool crashed;
        private bool preparedForClose;
        private bool transportCloseInProgress;
        private readonly Object internalLock = new Object();

        private static ILogger log;

        public AbstractMessageService(MessageServiceEventListener messageServiceEventListener, TransportFactory<T> transportFactory,
                                      MessageServiceContext context, MessageCreatableFactory factory,
                                      MessageProtocolContext protocolContext, ForgedCommandRegistryFactory forgedCommandRegistryFactory,
                                      ILoggerFactory loggerFactory)
        {
            // The logger factory is static and process-wide, so the last service built with a
            // non-null factory decides it for all later loggers.
            if (loggerFactory != null)
                LoggerFactory.Factory = loggerFactory;
            if (log == null)
                log = LoggerFactory.GetLogger("net.zalvevex.wellania.namedpipe.messaging.AbstractMessageService");

            this.messageServiceEventListener = messageServiceEventListener;
            // The listener gets a reference to this service before the members below are set, so
            // it should not call back into the service from setMessageService.
            messageServiceEventListener.setMessageService(this);
            this.commandFactory = new MessageServiceCommandFactory(forgedCommandRegistryFactory.Create(), this, context);
            this.protocolContext = protocolContext;
            this.transportFactory = transportFactory;
            // The connection manager must exist before the sender, receiver and proxy factory,
            // which all take it or its transport.
            this.ConnectionManager = createNew(transportFactory.Create(), protocolContext);
            this.MessageRegistry = new MessageRegistry(this);
            _messageSender = new MessageSender(this, ConnectionManager, context.IdleTimeout);
            messageReceiver = new MessageReceiver(this, commandFactory, ConnectionManager, factory, transportFactory.ConnectionProperties, context.AckInterval);
            proxyFactory = new ProxyFactory(this, getProxyPrefix(ConnectionManager.Transport));
            this.CommandInvokeQueue = new CommandInvokeQueue(this);
        }

        public void start()
        {
            start(null);
        }

        public void start(IEnumerable<AncillaryService> ancillaryServices)
        {
            // Start runs at most once per closed period: the flags are reset under the lock, and
            // the slow start-up work happens outside it.
            bool doStart = false;

            lock(internalLock)
            {
                if (closed)
                {
                    closed = false;
                    crashed = false;
                    preparedForClose = false;
                    doStart = true;
                }
            }

            if (doStart)
            {
                bool clean = false;
                try
                {
                    log.Info("Message service starting. serialization=" + protocolContext.getMessageProtocol() +
                            ", ackMode=" + transportFactory.ConnectionProperties.AcknowledgementMode);

                    messageServiceEventListener.messageServiceStarting();
                    // Connection, registry, sender and invoke queue start before the commands are
                    // created and before the receiver, so nothing arrives before there is anything
                    // to dispatch it.
                    ConnectionManager.start();
                    MessageRegistry.start();
                    _messageSender.start();
                    CommandInvokeQueue.start();
                    commandFactory.createCommands();

                    if (ancillaryServices != null)
                    {
                        foreach (AncillaryService ancillaryService in ancillaryServices)
                            ancillaryService.start();
                        this.ancillaryServices = ancillaryServices;
                    }

                    // The receiver starts last, after ancillary services, so incoming messages
                    // only reach fully started components.
                    messageReceiver.start();
                    messageServiceEventListener.messageServiceStarted();
                    log.Info("Message service started");
                    clean = true;
                }
                catch (Exception e)
                {
                    throw new MessageException("Messaging service start failed", e);
                }
                finally
                {
                    // On any start failure the partly started service is torn down as a crash,
                    // without notifying the listener of a crash.
                    if (!clean)
                        transportBroken(false);
                }
            }
        }

        public CmdClass getCommand<CmdClass>() where CmdClass : Command
        {
            return commandFactory.getCommand<CmdClass>();
        }

        public CmdClass getForgedCommand<CmdClass>()
        {
            return commandFactory.getForgedCommand<CmdClass>();
        }

        public void transportBroken()
        {
            transportBroken(true);
        }

        /// <summary>
        /// Crash handling. The flags make sure only one caller notifies and closes; later or
        /// concurrent calls only log.
        /// </summary>
        private void transportBroken(bool notify)
        {
            log.Error("Message service hanndling crash");
            // Runs on every call, even when the crash was already handled, so a waiting shutdown
            // command is always released.
            transportBrokenWhileClosing();

            bool hasCrashed = false;

            lock(internalLock)
            {
                if (!crashed && !closed)
                {
                    crashed = true;
                    // Setting closed here keeps a concurrent close() from running doClose a second
                    // time.
                    closed = true;
                    hasCrashed = true;
                }
            }

            if (hasCrashed)
            {
                try
                {
                    if (notify)
                    {
                        log.Debug("Notifying listener of crash");
                        messageServiceEventListener.messageServiceCrashed();
                        log.Debug("Listener notified of crash");
                    }
                }
                catch (Exception e)
                {
                    log.Warn("Event listener threw unhandled exception in messageServiceCrashed() event", e);
                }
                finally
                {
                    log.Debug("Closing message service due to crash");
                    // Close runs even if the listener throws; since crashed is set, doClose skips
                    // the close notification and the shutdown command.
                    doClose();
                    log.Debug("Message service closed due to crash");
                }
            }
            else
            {
                log.Debug("Message service already closed or crashed already handled");
            }

            log.Error("Message service crashed");
        }

        public void transportBrokenWhileClosing()
        {
            /* If we're attempting to close and the transport breaks then forcibly notify the shutdown
             * command that the service is closed. This shouldn't be needed when prepareForClose(true)
             * is called as prepareForClose already blocks until the service acknowledges a close. However
             * when the protocol doesn't call prepareForClose(true), this will ensure the shutdown still
             * is notified of the close. For example with C++, Shutdown::prepare is sent and then the
             * service is closed before sending an ACK back. For that reason the C++ client will never be
             * able to receive the ACK so this gets tripped when the transport breaks.
             *
             * Another case that this checks for is when both sides are shutting down. Assume the scenario:
             * (1) Client sends Shutdown::prepare
             * (2) Client receives Shutdown::prepare
             * (3) Client begins close, waiting for ACK for Shutdown::prepare on Client
             * (4) Client receives ACK for Shutdown::prepare from Server
             * (5) Client finishes close, closing client and transport
             *
             * (6) Server receives Shutdown::prepare, notifies service Client is attempting to close
             * (7) Server crashes trying to ACK Shutdown::prepare to closing Client
             * (8) Server treats socket error as crash, performs close
             *
             * But wait! We're not done, we have to make sure the client finishes its close:
             *
             * (9) Client never receives ACK, so client forcibly notifies shutdown command that service closed
             *
             * In either case both service and proxy side's shutdown command should get enough of an execution to
             * comfortably finish closing them and thus the service-agnostic commands can handle as needed.
             */

            if (getCommand<ShutdownCommandInvoker>() != null &&
                getCommand<ShutdownCommandInvoker>().Proxy != null)
            {
                getCommand<ShutdownCommandInvoker>().Proxy.messageServiceClosed();
            }
        }

        public Proxy createProxy(Messageable messageable)
        {
            return proxyFactory.createProxy(messageable);
        }

        public Proxy createProxy(string proxyId, MessageCreateable createable)
        {
            return proxyFactory.createProxy(proxyId, createable);
        }

        public Proxy getProxy(String proxyId)
        {
            return proxyFactory.getProxy(proxyId);
        }

        public void removeProxy(Proxy proxy)
        {
            proxyFactory.remove(proxy);
        }

        public void prepareForClose(bool notify)
        {
            bool sendClosingNotification = false;

            // Only the first caller performs the prepare; transportCloseInProgress tells later
            // callers and close() that a prepare is still running.
            lock(internalLock)
            {
                if (!preparedForClose)
                {
                    preparedForClose = true;
                    transportCloseInProgress = true;
                    sendClosingNotification = true;
                }
            }

            if (sendClosingNotification)
            {
                /* This is expected to be redundant normally, but
                 * needed when the protocol is C++ because it doesn't
                 * transition to closing state when it receives a
                 * shutdown prepare from the Java client. This wouldn't
                 * be normally needed as if the message service server
                 * is also in the process of closing, it will exit the
                 * close prematurely since the message service has
                 * already been closed.*/

                log.Info("Preparing for close");

                // A crashed service does not announce it is closing; ancillary services are still
                // closed, and are told whether it crashed.
                if (!crashed)
                {
                    log.Info("Telling message service client to shut down");
                    try
                    {
                        messageServiceEventListener.messageServiceWillClose();
                    }
                    catch (Exception e)
                    {
                        log.Warn("Event listener threw unhandled exception in messageServiceWillClose() event", e);
                    }
                }

                if (ancillaryServices != null)
                {
                    foreach (AncillaryService ancillaryService in ancillaryServices)
                    {
                        try
                        {
                            ancillaryService.close(crashed);
                        }
                        catch (Exception e)
                        {
                            log.Error("Error closing ancillary service", e);
                        }
                    }
                }

                lock (internalLock)
                {

                    try
                    {
                        log.Info("Telling connection manager to prepare for close");
                        ConnectionManager.prepareForClose();
                        log.Info("Connection manager prepared for close");
                    }
                    finally
                    {
                        /*
                         * Signal we're now done preparing
                         * the transport to close and return
                         */
                        transportCloseInProgress = false;
                        // Wakes callers blocked in the wait at the end of this method. This
                        // happens in finally, so they are released even if the connection manager
                        // throws.
                        Monitor.PulseAll(internalLock);
                    }
                }

                if (notify)
                {
                    /* Telling other side we're shutting down here instead of
                     * having the command registry tell it gives us correct
                     * chronological ordering guarantees (meaning that no
                     * commands from us are run after the other side recieves
                     * the shutdown command)
                     */
                    log.Info("Notify ON: issuing shutdown command");
                    try
                    {
                        getCommand<ShutdownCommandInvoker>().invoke();
                    } catch (Exception e)
                    {
                        log.Warn("Error performing shutdown command", e);
                    }
                    log.Debug("Notify complete");
                }

                /* Closing the registry stops commands coming from dispatcher
                 * but then Shutdown::prepare may never get to the other side
                 * because it can't be dispatched, so first tell other side
                 * of prepare close then stop the registry. This is more of
                 * chronological ordering issue than an internal messaging
                 * issue (if Shutdown::prepare was executed after other side
                 * gets Shutdown::close then messaging protocol would still
                 * be fine)
                 */
                log.Info("Telling message registry to stop");
                close(MessageRegistry, "registry");
            }

            /* There's another thread already closing but hasn't received an
             * acknowledgment yet, so wait until that thread has finished
             * preparing the close before finalizing the full close
             */
            lock (internalLock)
            {
                if (transportCloseInProgress)
                {
                    log.Debug("Prepare for close already in progress, waiting for transport close");
                    // Concurrent callers block here until the first caller finishes preparing the
                    // transport. A caller arriving after the pulse sees the flag already false and
                    // does not wait.
                    Monitor.Wait(internalLock);
                    log.Debug("Transport closed");
                }
            }
        }

        public void close()
        {
            bool shouldClose = false;

            lock(internalLock)
            {
               // A close is refused while a prepare is in progress, so the service is not torn
               // down under a shutdown handshake.
               if (!closed && !transportCloseInProgress)
                {
                    closed = true;
                    shouldClose = true;
                }
            }

            if (shouldClose)
            {
                doClose();
            }
        }

        /// <summary>
        /// Order matters: the prepare (registry stop and shutdown command) comes first, then
        /// receiver, sender, connection manager, proxies and invoke queue.
        /// </summary>
        protected virtual void doClose()
        {
            try
            {
                if (!crashed)
                {
                    log.Info("Message service closing");
                }
                // The shutdown command is only sent to the other side when the service did not
                // crash.
                prepareForClose(!crashed);

                close(messageReceiver, "receiver");
                close(_messageSender, "sender");
                close(ConnectionManager, "connection manager");
                close(proxyFactory, "proxy factory");
                close(this.CommandInvokeQueue, "invoke thread pool");
            }
            finally
            {
                if (!crashed)
                {
                    try
                    {
                        messageServiceEventListener.messageServiceClosed();
                    }
                    catch (Exception e)
                    {
                        log.Warn("Event listener threw unhandled exception in messageServiceClosed() event", e);
                    }
                    finally
                    {
                        log.Info("Message service closed");
                    }
                }
            }
        }

        /// <summary>
        /// A failure closing one component is logged and swallowed so the remaining components
        /// still close.
        /// </summary>
        private void close(Closeable closeable, String name)
        {
            if (closeable != null)
            {
                try
                {
                    closeable.close();
                }
                catch (Exception e)
                {
                    log.Error("Error closing " + name, e);
                }
            }
        }

        protected String getProxyPrefix(MessageServiceTransport transport)
        {
            // Proxy ids are prefixed with "server:endpoint:", which keeps ids from different
            // endpoints apart.
            return transport.ServerName + ":" + getEndPointName() + ":";
        }
    }
}

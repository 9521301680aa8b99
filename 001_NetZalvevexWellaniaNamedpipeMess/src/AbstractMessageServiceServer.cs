/*
 * Hosts a named server endpoint that accepts client connections and turns each one into its own
 * message service. The constructor requires a service name, resolves the serialization context,
 * builds the server command factory and parses the transport from the context. start() creates the
 * server commands before starting the transport, so they exist before any connection arrives. The
 * handlers report readiness, register each newly started connection through the command factory,
 * and pass failures to the server event listener. closed() and close() share internalLock, so
 * releasing one connection and shutting down the whole server never interleave.
 */
using System;
using System.IO;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using command;
    using connection;
    using connection.transport;
    using logging;
    using message.io;

    public abstract class AbstractMessageServiceServer : MessageServiceServer
    {
        private MessageServiceServerEventListener messageServiceServerEventListener;
        private MessageServiceServerCommandFactory serverCommandFactory;
        private MessageCreatableFactory factory;
        /// <summary>
        /// Kept so every connection registered later is built from the same server settings.
        /// </summary>
        private ServerMessageServiceContext context;
        private MessageProtocolContext protocolContext;
        private ServerTransport transport;

        private static ILogger log;

        public string Name { get; set; }

        /// <summary>
        /// Wraps the CreateListener in a MessageCreatableFactoryWrapper and forwards with a null
        /// logger factory, which leaves the global logger factory as it is.
        /// </summary>
        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public AbstractMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                            CreateListener createListener, ServerMessageServiceContext context,
                                            MessageProtocol protocol)
            : this(messageServiceServerEventListener, context,
                new MessageCreatableFactoryWrapper(createListener), protocol,
                null)
        {
        }

        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public AbstractMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                            CreateListener createListener, ServerMessageServiceContext context,
                                            MessageProtocol protocol,
                                            ILoggerFactory loggerFactory)
            : this(messageServiceServerEventListener, context,
                new MessageCreatableFactoryWrapper(createListener), protocol,
                loggerFactory)
        {
        }

        public AbstractMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                                                                                             ServerMessageServiceContext context,
                                            MessageCreatableFactory factory, MessageProtocol protocol)
            : this(messageServiceServerEventListener, context, factory, protocol, null)
        {
        }

        /// <summary>
        /// Guards only closed() and close(), so a per-connection release and a full shutdown cannot
        /// run at the same time.
        /// </summary>
        private readonly object internalLock = new Object();

        /// <summary>
        /// The logger factory is global: a non-null one replaces LoggerFactory.Factory for all
        /// later loggers, while the static log is looked up only once. A null or empty
        /// MessageServiceName throws ArgumentException before any other state is set. The parsed
        /// transport is given this server instance.
        /// </summary>
        public AbstractMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                            ServerMessageServiceContext context,
                                            MessageCreatableFactory factory, MessageProtocol protocol,
                                            ILoggerFactory loggerFactory)
        {
            if (loggerFactory != null)
                LoggerFactory.Factory = loggerFactory;
            if (log == null)
                log = LoggerFactory.GetLogger(typeof(AbstractMessageServiceServer));

            if (context.MessageServiceName == null || context.MessageServiceName.Length <= 0)
                throw new ArgumentException("Must specify a name for the server");

            Name = context.MessageServiceName;
            protocolContext = MessageProtocolContextFactory.getContext(protocol);
            this.messageServiceServerEventListener = messageServiceServerEventListener;
            serverCommandFactory = new MessageServiceServerCommandFactory(this, context);
            this.factory = factory;
            this.context = context;
            this.transport = TransportUriParser.parseServerUri(context, this, protocolContext);
        }

        public void start()
        {
            log.Info("Message service server using for " + protocolContext.getMessageProtocol() +
                " serialization");

            // Commands are created before the transport starts, so broadcast and forged commands
            // are available once connections begin.
            serverCommandFactory.createCommands();
            transport.start();
        }

        public void serverTransportReady(ServerTransport transport)
        {
            messageServiceServerEventListener.serverReadyForConnections();
        }

        /// <summary>
        /// Each newly started connection gets a fresh event listener from the server listener and
        /// is registered as its own message service.
        /// </summary>
        public void serverTransportStarted(ServerStartedTransport transport, ConnectionProperties properties)
        {
            ServerStartedMessageService messageService = null;

            try
            {
                log.Info("Message service server transport started");
                MessageServiceEventListener listener
                          = messageServiceServerEventListener.getEventListenerForNewConnection();
                messageService =
                         serverCommandFactory.registerNewConnectedMessageService(listener, transport, factory, protocolContext,
                                                                                                                          properties);
            }
            catch (Exception e)
            {
                // Whatever fails while setting up the connection is not rethrown: the connection
                // is closed, an IOException from that close is only logged, and the finally still
                // reports the original exception to the listener.
                try
                {
                    if (messageService != null)
                        messageService.close();
                    else
                        transport.close();
                }
                catch (IOException ioe)
                {
                    log.Warn("Error closing failed connection transport", ioe);
                }
                finally
                {
                    newClientConnectionFailed(e);
                }
            }
        }

        public void newClientConnectionFailed(Exception e)
        {
            log.Debug("Message service server failed to establish new client connection", e);
            messageServiceServerEventListener.newClientConnectionFailed(e);
        }

        public void serverConnectionFailed(Exception e)
        {
            log.Error("Message service server connection failed and could not be re-established", e);
            messageServiceServerEventListener.serverConnectionFailed(e);
        }

        /// <summary>
        /// Releases the connection's id in the transport and then drops the service from the
        /// command factory.
        /// </summary>
        public void closed(ServerStartedMessageService messageService)
        {
            lock (internalLock)
            {
                transport.closed(messageService.getServerStartedTransport().ConnectionId);
                serverCommandFactory.messageServiceClosed(messageService);
            }
        }

        /// <summary>
        /// An IOException from closing the transport is only logged; the finally still closes the
        /// command factory and tells the listener the server closed, even when another exception
        /// type propagates.
        /// </summary>
        public void close()
        {
            lock (internalLock)
            {
                try
                {
                    transport.close();
                }
                catch (IOException e)
                {
                    log.Warn("Error closing message service", e);
                }
                finally
                {
                    serverCommandFactory.close();
                    messageServiceServerEventListener.serverClosed();
                }
            }
        }

        /// <summary>
        /// Legacy broadcast commands must derive from CommandInvoker; the forged variant below has
        /// no such constraint.
        /// </summary>
        public CmdClass getBroadcastCommand<CmdClass>() where CmdClass : proxy.CommandInvoker
        {
            return serverCommandFactory.getLegacyBroadcastCommandInvoker<CmdClass>();
        }

        public CmdClass getForgedBroadcastCommand<CmdClass>()
        {
            return serverCommandFactory.getForgedBroadcastCommandInvoker<CmdClass>();
        }
    }
}

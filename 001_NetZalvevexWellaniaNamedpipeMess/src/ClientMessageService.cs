/*
 * Builds the client side of the named-pipe messaging service by turning the caller's arguments
 * into the single set the shared base service needs. Each public constructor chains, directly or
 * through another, into the private one. Along the way it fills in the defaults: the
 * GOOGLE_PROTOBUF protocol when none is given, a null logger factory when none is given, and a
 * MessageCreatableFactoryWrapper around an older CreateListener. The private constructor creates
 * the transport factory and the forged-command registry factory from the same client context. The
 * two overrides then give the base class a client connection manager and the endpoint label.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{

    public class ClientMessageService : AbstractMessageService<ClientTransport>
    {
        /// <summary>
        /// Wraps the CreateListener so it can be used as a MessageCreatableFactory, and resolves
        /// the protocol enum to its context before reaching the private constructor.
        /// </summary>
        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            CreateListener createListener,
            ClientMessageServiceContext context, 
            MessageProtocol protocol)
            : this(messageServiceEventListener, context, 
            new MessageCreatableFactoryWrapper(createListener), MessageProtocolContextFactory.getContext(protocol),
            null)
        {
        }
        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            CreateListener createListener, 
            ClientMessageServiceContext context, 
            MessageProtocol protocol,
            ILoggerFactory loggerFactory)
            : this(messageServiceEventListener, context,
            new MessageCreatableFactoryWrapper(createListener), MessageProtocolContextFactory.getContext(protocol),
            loggerFactory)
        {
        }

        /// <summary>
        /// Chains to the obsolete constructor that takes a protocol and a logger factory, passing
        /// GOOGLE_PROTOBUF and a null logger factory.
        /// </summary>
        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            CreateListener createListener, 
            ClientMessageServiceContext context)
            : this(messageServiceEventListener, createListener, context, 
            MessageProtocol.GOOGLE_PROTOBUF, 
            null)
        {
        }

        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            CreateListener createListener,
            ClientMessageServiceContext context, 
            ILoggerFactory loggerFactory)
            : this(messageServiceEventListener, createListener, context, 
            MessageProtocol.GOOGLE_PROTOBUF, 
            loggerFactory)
        {
        }



        /// <summary>
        /// Protocol-aware constructor with no logger factory; the base receives null for it.
        /// </summary>
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            ClientMessageServiceContext context,
            MessageCreatableFactory factory,
            MessageProtocol protocol)
            : this(messageServiceEventListener, context, factory, MessageProtocolContextFactory.getContext(protocol),
            null)
        {
        }
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            ClientMessageServiceContext context,
            MessageCreatableFactory factory, 
            MessageProtocol protocol,
            ILoggerFactory loggerFactory)
            : this(messageServiceEventListener, context, factory, MessageProtocolContextFactory.getContext(protocol),
            loggerFactory)
        {
        }

        /// <summary>
        /// Chains through the protocol-taking overload with GOOGLE_PROTOBUF and a null logger
        /// factory.
        /// </summary>
        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            ClientMessageServiceContext context,
            MessageCreatableFactory factory)
            : this(messageServiceEventListener, context, factory, 
           MessageProtocol.GOOGLE_PROTOBUF, 
            null)
        {
        }

        public ClientMessageService(
            MessageServiceEventListener messageServiceEventListener,
            ClientMessageServiceContext context, 
            MessageCreatableFactory factory,
            ILoggerFactory loggerFactory)
            : this(messageServiceEventListener, context, factory,  
            MessageProtocol.GOOGLE_PROTOBUF, 
            loggerFactory)
        {
        }

        /// <summary>
        /// Every public constructor ends here. The same context object is given to the transport
        /// factory, the base service and the forged-command registry factory, so all three see the
        /// same settings.
        /// </summary>
        private ClientMessageService(
           MessageServiceEventListener messageServiceEventListener,
           ClientMessageServiceContext context,
           MessageCreatableFactory factory, 
           MessageProtocolContext protocolContext,
           ILoggerFactory loggerFactory)
            :base(messageServiceEventListener, new ClientTransportFactory(context,protocolContext), 
                 context,  factory, protocolContext, 
                 new ClientForgedCommandRegistryFactory(context),
                 loggerFactory)
        {

        }
        /// <summary>
        /// Called by the base service with a transport it made, which comes from
        /// ClientTransportFactory.Create. It returns the client-specific connection manager bound
        /// to this service.
        /// </summary>
        protected override ConnectionManager createNew(ClientTransport transport, MessageProtocolContext protocolContext)
        {
            return new ClientConnectionManager(this, transport, protocolContext);
        }

        /// <summary>
        /// Fixed label that names this side of the connection to the base service.
        /// </summary>
        protected override string getEndPointName()
        {
            return "CLIENT";
        }
    }
}

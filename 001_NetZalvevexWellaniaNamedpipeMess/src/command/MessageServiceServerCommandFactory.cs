using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.command.broadcast;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Server side: scans the forged commands once, holds the legacy and forged broadcast invokers,
    /// and starts one message service per connected client, which it joins to every broadcast.
    /// </summary>
    internal class MessageServiceServerCommandFactory : Closeable
    {
        private MessageServiceServer messageServiceServer;
        private ServerMessageServiceContext context;

        private MessageServiceServerForgedCommandRegistry forgedCommandRegistry;
        private LegacyBroadcastCommandFactory legacyBroadcastCommandFactory;
        private ForgedBroadcastCommandFactory forgedBroadcastCommandFactory;
        private List<ServerStartedMessageService> messageServices = new List<ServerStartedMessageService>();
        private bool closed;

        public MessageServiceServerCommandFactory(MessageServiceServer messageServiceServer, ServerMessageServiceContext context)
        {
            this.messageServiceServer = messageServiceServer;
            this.context = context;
        }

        public void createCommands()
        {
            forgedCommandRegistry = new MessageServiceServerForgedCommandScanner(context).scan();
            legacyBroadcastCommandFactory = new LegacyBroadcastCommandFactory(context.BroadcastCommandInvokersContext);
            legacyBroadcastCommandFactory.createCommands();
            forgedBroadcastCommandFactory = new ForgedBroadcastCommandFactory(forgedCommandRegistry.ForgedBroadcastCommandInvokerRegistry);
            forgedBroadcastCommandFactory.createCommands();
        }

        public ServerStartedMessageService registerNewConnectedMessageService(
            MessageServiceEventListener listener, ServerStartedTransport transport, MessageCreatableFactory factory,
            MessageProtocolContext protocolContext, ConnectionProperties properties)
        {
            ServerStartedMessageService messageService = new ServerStartedMessageService(listener, transport,
                messageServiceServer, context, factory, protocolContext,
                forgedCommandRegistry.ForgedCommandInvokerRegistry, properties);
            messageService.start();
            bool serverClosed;
            lock (messageServices)
            {
                serverClosed = closed;
                messageServices.Add(messageService);
                foreach (BroadcastCommandInvoker invoker in legacyBroadcastCommandFactory.getCommandInvokers())
                    invoker.createCommand(messageService);
                forgedBroadcastCommandFactory.registerNewConnectedMessageService(messageService);
            }
            // The server closed while this service was starting, so close() did not see it.
            if (serverClosed)
                messageService.close();
            return messageService;
        }

        public void messageServiceClosed(ServerStartedMessageService messageService)
        {
            lock (messageServices)
            {
                messageServices.Remove(messageService);
                legacyBroadcastCommandFactory.messageServiceClosed(messageService);
                forgedBroadcastCommandFactory.messageServiceClosed(messageService);
            }
        }

        /// <summary>
        /// Closes every connected service (one still starting closes once started); each one then reports itself closed.
        /// </summary>
        public void close()
        {
            List<ServerStartedMessageService> toClose;
            lock (messageServices)
            {
                closed = true;
                toClose = new List<ServerStartedMessageService>(messageServices);
            }
            foreach (ServerStartedMessageService messageService in toClose)
                messageService.close();
        }

        public C getLegacyBroadcastCommandInvoker<C>() where C : CommandInvoker
        {
            return legacyBroadcastCommandFactory.getCommand<C>();
        }

        public C getForgedBroadcastCommandInvoker<C>()
        {
            return forgedBroadcastCommandFactory.get<C>();
        }
    }
}

using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Creates a service's commands when it starts: the built-in control commands, the invokers of
    /// the context's CommandInvokersContext and the forged invokers and invokeables.
    /// </summary>
    internal class MessageServiceCommandFactory
    {
        private MessageServiceForgedCommandRegistry forgedCommandRegistry;
        private MessageService<MessageServiceTransport> messageService;
        private MessageServiceContext context;

        private List<CommandInvoker> commandInvokers = new List<CommandInvoker>();
        private ForgedCommandFactory forgedCommandFactory;
        private ForgedCommandInvokeableFactory forgedCommandInvokeableFactory;

        public MessageServiceCommandFactory(MessageServiceForgedCommandRegistry forgedCommandRegistry,
                                            MessageService<MessageServiceTransport> messageService,
                                            MessageServiceContext context)
        {
            this.forgedCommandRegistry = forgedCommandRegistry;
            this.messageService = messageService;
            this.context = context;
        }

        public void createCommands()
        {
            List<CommandInvoker> invokers = new List<CommandInvoker>
            {
                new ShutdownCommandInvoker(), new MissingMessageCommandInvoker(),
                new PingCommandInvoker(), new PingAsyncCommandInvoker()
            };
            if (context.CommandInvokersContext != null)
                invokers.AddRange(context.CommandInvokersContext.createCommandInvokers());
            foreach (CommandInvoker invoker in invokers)
                invoker.createCommand(messageService);
            lock (commandInvokers)
                commandInvokers.AddRange(invokers);

            forgedCommandInvokeableFactory = new ForgedCommandInvokeableFactory(
                forgedCommandRegistry.ForgedCommandInvokeableRegistry, context.ForgedCommandContext);
            forgedCommandInvokeableFactory.createCommands();
            forgedCommandFactory = new ForgedCommandFactory(forgedCommandRegistry.ForgedCommandInvokerRegistry, messageService);
            forgedCommandFactory.createCommands();
        }

        /// <summary>
        /// Null until createCommands has made a command of that class.
        /// </summary>
        public C getCommand<C>() where C : CommandInvoker
        {
            lock (commandInvokers)
            {
                foreach (CommandInvoker invoker in commandInvokers)
                {
                    if (invoker is C command)
                        return command;
                }
            }
            return default(C);
        }

        public C getForgedCommand<C>()
        {
            return forgedCommandFactory.get<C>();
        }

        public CommandInvokeable getForgedCommandInvokeable(string type)
        {
            return forgedCommandInvokeableFactory.get(type);
        }
    }
}

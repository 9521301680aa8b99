using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging.command
{
    /// <summary>
    /// Holds the invokers that a CommandInvokersContext creates; a null context gives none.
    /// </summary>
    public abstract class AbstractLegacyCommandFactory<T> where T : CommandInvoker
    {
        private CommandInvokersContext<T> commandInvokersContext;
        private List<T> commandInvokers = new List<T>();

        protected AbstractLegacyCommandFactory(CommandInvokersContext<T> commandInvokersContext)
        {
            this.commandInvokersContext = commandInvokersContext;
        }

        public void createCommands()
        {
            if (commandInvokersContext != null)
                commandInvokers.AddRange(commandInvokersContext.createCommandInvokers());
        }

        public IEnumerable<T> getCommandInvokers()
        {
            return commandInvokers;
        }

        public C getCommand<C>() where C : CommandInvoker
        {
            foreach (T invoker in commandInvokers)
            {
                if (invoker is C command)
                    return command;
            }
            return default(C);
        }
    }
}

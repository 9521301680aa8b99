/*
 * Decides which MessageCreateable should handle an incoming CREATE message by trying a fixed chain
 * of sources in turn. The order is: a forged command registered for the type, then the built-in
 * shutdown, missing-message and ping types, then the user-supplied factory. When every source
 * fails, create returns a MalformedCommandInvokeable that carries the reason instead of returning
 * null.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class InternalCreateListener
    {

        private MessageService<MessageServiceTransport> messageService;
        private MessageServiceCommandFactory commandFactory;
        private MessageCreatableFactory factory;

        public InternalCreateListener(
            MessageService<MessageServiceTransport> messageService,
            MessageServiceCommandFactory commandFactory,
             MessageCreatableFactory factory)
        {
            this.messageService = messageService;
            this.commandFactory = commandFactory;
            this.factory = factory;
        }

        
        /// <summary>
        /// Example: a type with no forged command, no built-in match, and a factory that throws
        /// gives a MalformedCommandInvokeable holding that exception. If the factory returns null
        /// instead, the final fallback wraps an ArgumentException naming the type.
        /// </summary>
        public MessageCreateable create(MessageableCreationContext ctx)
        {
            MessageCreateable creatable = commandFactory.getForgedCommandInvokeable(ctx.Type);
            if (creatable == null)
            {
                creatable = createStandardType(ctx);
            }

            // A null factory skips this step and goes straight to the final fallback.
            if (creatable == null && factory != null)
            {
                try
                {
                    creatable = factory.create(ctx); 
                    
                }
                catch(Exception e)
                {
                    creatable = new MalformedCommandInvokeable(ctx.Type, e);

                }
            }
            if (creatable == null)
            {
                creatable = new MalformedCommandInvokeable(ctx.Type,
                        new ArgumentException("Unknown command type : " + ctx.Type +
                                ". Did you annotate a valid class with @ForgedCommandInvokeable for this name?" +
                                " Or is there does your CreateListener know how to create a MessageCreateable for this type?"));

            }
            return creatable;
        }

        /// <summary>
        /// Matches the type against the three built-in TYPE strings and returns null for anything
        /// else. Only the shutdown and missing-message invokeables need the service.
        /// </summary>
        public MessageCreateable createStandardType(MessageableCreationContext ctx)
        {
            if (ShutdownCommandInvokeable.TYPE.Equals(ctx.Type))
            {
                return new ShutdownCommandInvokeable(this.messageService);
            }

            else if (MissingMessageCommandInvokeable.TYPE.Equals(ctx.Type))
            {
                return new MissingMessageCommandInvokeable(this.messageService);
            }

            else if (PingCommandInvokeable.TYPE.Equals(ctx.Type))
            {
                return new PingCommandInvokeable();
            }
            else
                return null;
        }
    }
}

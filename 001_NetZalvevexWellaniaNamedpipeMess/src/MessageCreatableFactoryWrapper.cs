/*
 * Adapts an older CreateListener, which works only from a type name, to the
 * MessageCreatableFactory interface.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class MessageCreatableFactoryWrapper : MessageCreatableFactory
    {
        CreateListener createListener;

        public MessageCreatableFactoryWrapper(CreateListener createListener)
        {
            this.createListener = createListener;
        }

        public MessageCreateable create(MessageableCreationContext ctx)
        {
            // Only the type is passed on, so the message and service held in the context are not
            // used.
            return createListener.create(ctx.Type);
        }
    }
}

/*
 * Queue whose worker thread passes each dequeued item to Actor.receive; Actor must be set before
 * items arrive, as handle() calls it on the queue thread without a null check.
 */
using System;
using System.Collections.Generic;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using connection.transport;

    internal class ActorMessageQueue<T> : AbstractMesssageQueue<T>
    {
        public MessageActor<T> Actor { get; set; }

        public ActorMessageQueue(MessageService<MessageServiceTransport> messageService, String queueName)
            : base(messageService, queueName)
        {
        }

        public ActorMessageQueue(MessageService<MessageServiceTransport> messageService, String queueName,
                                 IComparer<T> comparer)
            : base(messageService, queueName, comparer)
        {
        }

        protected void setActor(MessageActor<T> actor)
        {
            this.Actor = actor;
        }

        protected override void handle(T dequeued)
        {
            Actor.receive(dequeued);
        }
    }
}

/*
 * Prioritised queue that hands each incoming message to a MessageRouterActor. ACK frames are
 * handled ahead of other messages.
 */
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;


namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessageRouter : ActorMessageQueue<Message>
    {
        public MessageRouter(
            MessageService<MessageServiceTransport> messageService,
            string queueName,
            MessageActorRef<Message> sequencer,
            MessageActorRef<Message> acknowledger,
            MessageActorRef<Message> control) :base(messageService, queueName, new MessagePrioritiser())
        {

            // Uses the service's registry to settle ACK frames; the other three targets get
            // everything else.
            this.setActor(new MessageRouterActor(messageService.MessageRegistry,
                sequencer, acknowledger, control));
        }
    }
}

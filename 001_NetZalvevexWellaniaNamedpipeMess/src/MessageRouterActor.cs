/*
 * Sends each received message to the right place. ACK frames settle entries in the outbound
 * registry. CONTROL messages are passed to the acknowledger, the control target and the sequencer.
 * All other messages are passed to the sequencer and then the acknowledger.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessageRouterActor : MessageActor<Message>
    {
        private MessageActorRef<Message> acknowledger;
        private MessageActorRef<Message> control;
        private MessageActorRef<Message> sequencer;
        private IMessageRegistry registry;

        public MessageRouterActor(IMessageRegistry registry,
            MessageActorRef<Message> sequencer,
            MessageActorRef<Message> acknowledger,
            MessageActorRef<Message> control)
        {
            this.sequencer = sequencer;
            this.acknowledger = acknowledger;
            this.control = control;
            this.registry = registry;
        }


        public void receive(Message message)
        {
            if (message.Header.Type == MessageFrameFlag.ACK)
            {
                // A frame with ranges acknowledges each number in them; otherwise only the
                // header's own sequence number is acknowledged.
                if (message.Header.AckRanges != null)
                {
                    registry.acknowledged(message.Header.AckRanges);
                }
                else
                {
                    registry.acknowledged(message.Header.SequenceNumber);
                }
            }
            else
            {

                if (message.Header.Type == MessageFrameFlag.CONTROL)
                {
                    // CONTROL is acknowledged before it is sequenced, and also passed to the control
                    // queue.
                    acknowledger.enqueue(message);
                    control.enqueue(message);
                    sequencer.enqueue(message);
                }
                else
                {
                    // Data is queued for sequencing before its acknowledgement is queued.
                    sequencer.enqueue(message);
                    acknowledger.enqueue(message);
                }
            }

        }
    }
}

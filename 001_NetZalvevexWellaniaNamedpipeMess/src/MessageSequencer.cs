/*
 * Restores sequence order for incoming messages before they reach the consumer. MessageSequencer
 * is a queue whose actor, MessageSequencerActor, passes in-order messages straight through and
 * holds early arrivals in a priority queue keyed by sequence number. The actor reports gaps
 * through the informOfGap callback so the missing numbers can be requested. MessageSequenceBuffer
 * is a separate plain FIFO wrapper.
 */
using System;
using System.Collections.Generic;

using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    /// <summary>
    /// getNext throws InvalidOperationException when the buffer is empty, so callers should check
    /// hasNext first.
    /// </summary>
    public class MessageSequenceBuffer
    {

        private Queue<Message> buffer;

        public MessageSequenceBuffer()
        {
            this.buffer = new Queue<Message>();
        }

        public void add(Message message)
        {
            this.buffer.Enqueue(message);
        }

        public bool hasNext()
        {
            return this.buffer.Count > 0;
        }

        public Message getNext()
        {
            return this.buffer.Dequeue();
        }
    }

    class MessageSequencer : ActorMessageQueue<Message>
    {

        public MessageSequencer(MessageService<MessageServiceTransport> messageService, string queueName, MessageConsumer consumer, MessageSequencerActor.IsMissing informOfGap)
          : base(messageService, queueName, new MessagePrioritiser())
        {

            this.setActor(new MessageSequencerActor(messageService, consumer, informOfGap));
        }
    }

    class MessageSequencerActor : MessageActor<Message>
    {

        private static ILogger log = LoggerFactory.GetLogger(typeof(MessageSequencerActor));


        /// <summary>
        /// Keyed by sequence number, so Dequeue returns the lowest buffered number.
        /// </summary>
        private Priority_Queue.IPriorityQueue<Message, long> buffer = new Priority_Queue.SimplePriorityQueue<Message, long>();

        /// <summary>
        /// Next expected sequence number, starting at 0.
        /// </summary>
        private long sequenceNumber;

        private bool waitingForMissing;

        /// <summary>
        /// Numbers below this have already been reported missing and are not reported again.
        /// </summary>
        private long informedUpTo;

        private MessageService<MessageServiceTransport> messageService;

        private MessageActorRef<Message> consumer;

        private IsMissing informOfGap;

        public delegate void IsMissing(HashSet<long> m);

        public MessageSequencerActor(MessageService<MessageServiceTransport> messageService,
            MessageActorRef<Message> consumer,
            IsMissing informOfGap)
        {
            this.messageService = messageService;
            this.consumer = consumer;
            this.informOfGap = informOfGap;
        }

        public void receive(Message message)
        {
            // The result stays true while messages are buffered behind a gap. While it is true,
            // new early arrivals do not trigger another gap report.
            this.waitingForMissing = this.handleRecursive(message, waitingForMissing);
        }

        /// <summary>
        /// Example: expecting 5, message 8 arrives, is buffered, and 5, 6 and 7 are reported,
        /// leaving informedUpTo at 8. When 5 arrives it is delivered, 8 is taken out, found still
        /// early and buffered again. No new gap is reported because 6 and 7 were already reported.
        /// Non-API frames that arrive in order advance the number but are not passed to the
        /// consumer.
        /// </summary>
        private bool handleRecursive(Message message, bool stillWaiting)
        {

            if (message.Header.SequenceNumber == this.sequenceNumber)
            {
                if (message.Header.Type == MessageFrameFlag.API)
                    this.consumer.enqueue(message);
                this.sequenceNumber++;

                return this.buffer.Count > 0 && this.handleRecursive(this.buffer.Dequeue(), false);

            }
            else if (message.Header.SequenceNumber > this.sequenceNumber)
            {

                this.buffer.Enqueue(message, message.Header.SequenceNumber);

                HashSet<long> missing = stillWaiting ? null : this.missing(message);
                if (missing != null && missing.Count > 0)
                {
                    this.informOfGap(missing);
                }

                return true;
            }
            else
            {
                // A number below the expected one is dropped, and then the buffered head is
                // retried.
                log.Warn("Received a message with sequence older than current sequence.");

                return this.buffer.Count > 0 && this.handleRecursive(this.buffer.Dequeue(), stillWaiting);
            }
        }

        private HashSet<long> missing(Message message)
        {
            long nextSeq = message.Header.SequenceNumber;
            log.Info("Detected message sequence gap. Current sequence number="
              + this.sequenceNumber + ", next received sequence number=" + nextSeq);

            HashSet<long> m = new HashSet<long>();

            // Starts at the later of the expected number and informedUpTo. With 9 expected,
            // informedUpTo at 8 and next 10, only 9 is reported.
            for (long i = Math.Max(this.sequenceNumber, this.informedUpTo); i < nextSeq; ++i)
            {
                m.Add(i);
            }
            this.informedUpTo = Math.Max(this.informedUpTo, nextSeq);

            return m;
        }
    }
}

/*
 * Queues acknowledgements for received messages and has them sent by MessageAcknowledgerActor.
 * There are two modes. In SINGULAR mode each message goes into the store and is acknowledged on
 * its own. In any other mode the sequence numbers are folded into contiguous ranges, and those
 * ranges are sent when dequeue returns null after an idle wait.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using Range = net.zalvevex.wellania.namedpipe.messaging.message.Range;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessageAcknowledger : ActorMessageQueue<Message>
    {
        private ConnectionProperties properties;
        private int idleTimeout;
        /// <summary>
        /// Inclusive sequence ranges gathered in non-SINGULAR mode. Access goes through a lock on
        /// the list itself.
        /// </summary>
        private List<Range> ackRanges = new List<Range>();

        public MessageAcknowledger(
            MessageService<MessageServiceTransport> messageService, 
            ConnectionProperties properties,
            int idleTimeout) : base(
            messageService, "ICEmessaging Acknowledger", new MessagePrioritiser())
        {
            this.properties = properties;
            this.idleTimeout = idleTimeout;
            setActor(new MessageAcknowledgerActor(messageService, this));
        }
        /// <summary>
        /// Monitor.Wait requires the caller to hold queueLock. idleTimeout is read as whole
        /// seconds. If the store is still empty after the wait, this returns null, which tells the
        /// actor to flush the gathered ranges.
        /// </summary>
        protected override Message dequeue(ICollection<Message> store, object queueLock)
        {
            if (store.Count == 0)
            {
                Monitor.Wait(queueLock, new TimeSpan(0,0,idleTimeout));
            }

            if (store.Count > 0)
            {
                return base.dequeue(store, queueLock);
            }
            return null;
        }

        public override void enqueue(Message messageToAck)
        {
            // SINGULAR messages go through the prioritised store, so ACK frames come first and
            // lower sequence numbers before higher ones.
            if (AcknowledgementMode.SINGULAR.Equals(properties.AcknowledgementMode))
            {
                base.enqueue(messageToAck);
            }
            else
            {
 
                // Nothing is added to the store in this mode. Example: 5, 6, 7 give [5,7]; 9 then
                // starts [9,9]; a later 8 extends [5,7] to [5,8] and is not merged with [9,9].
                long sequenceNumber = messageToAck.Header.SequenceNumber;

                lock (ackRanges)
                {
                    Range current = null;
                    foreach (Range next in ackRanges)
                    {
                        if (next.Max == (sequenceNumber - 1))
                        {
                            next.Max = sequenceNumber;
                            current = next;
                            break;
                        }
                    }
                    if (current == null)
                    {
                        current = new Range(sequenceNumber, sequenceNumber);
                        ackRanges.Add(current);
                    }
                }

            }

        }

        /// <summary>
        /// Returns a copy and empties the list under one lock, so each range is handed out once.
        /// </summary>
        public List<Range> getAndClearAckRanges()
        {
            lock (ackRanges)
            {
                List<Range> rtn = new List<Range>(ackRanges);
                ackRanges.Clear();
                return rtn;
            }
        }
    }
}

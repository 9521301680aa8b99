/*
 * Queues outbound data messages and acknowledgements, and writes them to the current connection on
 * the queue's worker thread. send stamps each data message with the next sequence number,
 * registers it with the service's message registry and enqueues it. acknowledge and
 * acknowledgeRanges enqueue header-only ACK frames, and resend puts an already numbered message
 * back on the queue. The queue is ordered by OutboundMessagePrioritiser, and when it stays empty
 * for the idle timeout the worker sends a ping instead. Once a shutdown command has been written,
 * a later write failure ends the worker with a warning rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using Range = net.zalvevex.wellania.namedpipe.messaging.message.Range;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class MessageSender : AbstractMesssageQueue<OutboundMessage>, IMessageSender
    {

        /// <summary>
        /// Static, so this one lock serialises numbering and enqueueing across every MessageSender
        /// in the process, not just within this instance.
        /// </summary>
        private static object locker = new object();

        private static ILogger log = LoggerFactory.GetLogger(typeof(MessageSender));

        private ConnectionManager connectionManager;

        /// <summary>
        /// Idle wait in minutes, as the TimeSpan in dequeue uses it.
        /// </summary>
        private int idleTimeout;

        /// <summary>
        /// Set once a non-ACK shutdown invoke or response has been written. It decides how a later
        /// failed write is reported.
        /// </summary>
        private bool shutdownSent = false;

        /// <summary>
        /// Next sequence number to assign. It is read and advanced only while holding locker.
        /// </summary>
        private long sequenceNumber = 0L;

        public MessageSender(MessageService<MessageServiceTransport> messageService, 
            ConnectionManager connectionManager, 
            int idleTimeout) : base(messageService, "MelmeVia Sender", new OutboundMessagePrioritiser())
        {
            this.connectionManager = connectionManager;
            this.idleTimeout = idleTimeout;
        }

        /// <summary>
        /// Waits at most idleTimeout minutes for work. Monitor.Wait releases queueLock while
        /// waiting, so the caller must already hold it. If the store is still empty on waking,
        /// whether from timeout or otherwise, the method returns null, and handle turns that into a
        /// ping.
        /// </summary>
        protected override OutboundMessage dequeue(ICollection<OutboundMessage> store, object queueLock)
        {
            if (store.Count == 0)
            {
                Monitor.Wait(queueLock, new TimeSpan(0, this.idleTimeout, 0));

            }
            if (store.Count > 0)
                return base.dequeue(store, queueLock    );
            else
                return null;
        }

        protected override void doRun()
        {
            try
            {
                base.doRun();
            }
            catch (SendErrorAfterShutdownException)
            {
                log.Warn("Message send error after shutdown sent. Sender thread will exit");
            }
        }

        /// <summary>
        /// A successful write marks the message as written. The ACK check comes first because
        /// acknowledgements have a null payload, and short-circuiting keeps Payload from being read
        /// for them.
        /// </summary>
        protected override void handle(OutboundMessage queued)
        {
            if (queued != null)
            {
                if (this.connectionManager.Connection.write(queued))
                {
                    queued.writtenSuccessfully();
                    if (!queued.Message.Header.Type.Equals(MessageFrameFlag.ACK) &&
                        ShutdownCommandInvokeable.TYPE.Equals(queued.Message.Payload.Type) &&
                        ((Operation.CMD_INVOKE.Equals(queued.Message.Payload.Operation)) ||
                         (Operation.CMD_RESPONSE.Equals(queued.Message.Payload.Operation))))
                    {
                        this.shutdownSent = true;
                    }
                }
                else if (this.shutdownSent)
                {
                    // Caught in doRun, so the worker logs a warning and exits instead of failing.
                    throw new SendErrorAfterShutdownException();
                }
                else
                {
                    // A write failure before shutdown propagates out of doRun.
                    throw new InvalidOperationException("Unrecoverable connection write failure: " + queued);
                }
            }
            else
            {
                this.MessageService.
                    getCommand<PingAsyncCommandInvoker>().
                    doPing();
            }
        }

        public void send(Proxy proxy,
          Operation operation,
          MessageData data,
          Metadata metadata)
        {
            this.send(proxy, operation, data, MessageFrameFlag.API, metadata);
        }

        /// <summary>
        /// The number is read, used and incremented inside the lock, so messages get 0, 1, 2 and so
        /// on in enqueue order. Registering before enqueueing means the message is already in the
        /// registry before the worker can write it.
        /// </summary>
        public void send(Proxy proxy,
          Operation operation,
          MessageData data,
          MessageFrameFlag type,
          Metadata metadata)
        {
            lock (locker)
            {
                DataOutboundMessage outbound = new DataOutboundMessage(this.constructMessage(proxy, operation, data, this.sequenceNumber, type, metadata), proxy);
                this.MessageService.MessageRegistry.register(outbound);
                this.enqueue(outbound);
                ++this.sequenceNumber;
            }

        }

        /// <summary>
        /// Copies the received message's proxy ID and sequence number into an ACK frame with no
        /// payload. The acknowledgement takes no sequence number of its own.
        /// </summary>
        public void acknowledge(Message messageToAck)
        {
            lock (locker)
            {
                Message acknowledgement = new Message(
                  new Header(messageToAck.Header.ProxyId, messageToAck.Header.SequenceNumber, MessageFrameFlag.ACK),
                  null);

                this.enqueue(new AckOutboundMessage(acknowledgement));
            }
        }

        /// <summary>
        /// The header carries an empty proxy ID and sequence 0. Which messages are acknowledged is
        /// given only by ackRanges.
        /// </summary>
        public void acknowledgeRanges(List<Range> ackRanges)
        {
            lock (locker)
            {
                Message acknowledgement = new Message(
                  new Header("", 0, MessageFrameFlag.ACK, ackRanges), null);

                this.enqueue(new AckOutboundMessage(acknowledgement));
            }
        }

        /// <summary>
        /// Re-enqueues the message with its original sequence number and does not register it
        /// again.
        /// </summary>
        public void resend(DataOutboundMessage outbound)
        {
            lock (locker)
            {
                this.enqueue(outbound);
            }
        }

        private Message constructMessage(Proxy proxy, Operation operation, MessageData data, long sequenceNumber, MessageFrameFlag type, Metadata metadata)
        {
            Header header = new Header(proxy.ID, sequenceNumber, type);
            Payload payload = new Payload(proxy.MessageableType, operation, data, metadata);

            return new Message(header, payload);
        }
    }
}

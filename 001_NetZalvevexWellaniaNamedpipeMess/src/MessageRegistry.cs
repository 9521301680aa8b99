/*
 * Tracks every outbound data message by sequence number until it is acknowledged, and watches for
 * messages that wait too long. A background thread scans the registry every five seconds. It warns
 * when sent messages have waited more than half of MAX_ACK_WAIT. When any message passes the full
 * limit, it stops and reports the transport as broken. Acknowledgement calls remove entries, and
 * resend requests fetch entries and reset their sent time. All access to the dictionary goes
 * through the static locker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using Range = net.zalvevex.wellania.namedpipe.messaging.message.Range;
using net.zalvevex.wellania.namedpipe.messaging.message.io;


namespace net.zalvevex.wellania.namedpipe.messaging
{
    public class MessageRegistry : AbstractMessageServiceThread, IMessageRegistry
    {
        /// <summary>
        /// Measured in DateTime ticks of 100 ns: 20*60*1000*1000*10 = 12,000,000,000 ticks, which
        /// is 20 minutes. The warning threshold is half of that, 10 minutes.
        /// </summary>
        private static long MAX_ACK_WAIT = 20 * 60 * 1000 * 1000L * 10;
        private static int CHECK_INTERVAL = 5000;

        /// <summary>
        /// Static, so it is shared by every MessageRegistry in the process.
        /// </summary>
        private static object locker = new object();
        private static ILogger log = LoggerFactory.GetLogger(typeof(MessageRegistry));

        /// <summary>
        /// Longest time seen between sending and acknowledgement, in ticks; it is only updated
        /// here.
        /// </summary>
        long maxWait = 0;

        private Dictionary<long, DataOutboundMessage> REGISTRY = new Dictionary<long, DataOutboundMessage>();
        /// <summary>
        /// Until the first acknowledgement, this stays -1, so the logged gap is now plus one.
        /// </summary>
        private long lastAck = -1;

        public MessageRegistry(MessageService<MessageServiceTransport> messageService) :
            base(messageService, "ICEmessaging Registry")
        { }

        /// <summary>
        /// Only messages reporting isSent are timed. One message over the limit stops the scan and
        /// the loop and leads to transportBroken. Messages between half and the full limit are
        /// counted for a single warning per pass.
        /// </summary>
        protected override void doRun()
        {
            bool broken = false;
            while (Running && !broken)
            {
                long now = DateTime.Now.Ticks;
                long sinceLastAck = now - lastAck;

                lock (locker)
                {
                    bool hadProblem = false;
                    int num = 0;
                    foreach (DataOutboundMessage message in REGISTRY.Values)
                    {
                        if (message.isSent())
                        {
                            long awaiting = now - message.SentTime;
                            if (awaiting > MAX_ACK_WAIT)
                            {
                                log.Error("Message send timeout (" + awaiting + "): " + message);
                                log.Error("Last ack received" + sinceLastAck + "ticks ago");
                                broken = true;
                                break;
                            }
                            else if (awaiting > (MAX_ACK_WAIT / 2))
                            {
                                hadProblem = true;
                                num++;
                            }
                        }

                    }
                    if (hadProblem == true && broken == false)
                    {
                        log.Warn("Waited an abnormal amount of time for " + num + " messages to be acknowledged. Last ack received" + sinceLastAck + "ticks ago");
                    }
                }
                if (!broken)
                {
                    sleep();
                }
            }

            if (broken)
            {
                MessageService.transportBroken();
            }
        }

        /// <summary>
        /// Sequence numbers that are not in the registry are skipped without error. Each message
        /// found has its sent time reset before it is returned, which restarts its timeout. For
        /// example, asking for 4, 7 and 9 when only 4 and 9 are held returns two messages and logs
        /// "4,9".
        /// </summary>
        public IList<DataOutboundMessage> retrieveAndResetSentTime(IList<long> toRetrieve)
        {
            IList<DataOutboundMessage> list = new List<DataOutboundMessage>();

            StringBuilder seqnos = new StringBuilder();
            bool first = true;

            lock (locker)
            {
            foreach (long num in toRetrieve)
            {
                DataOutboundMessage data;
                REGISTRY.TryGetValue(num, out data);
                if (data != null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        seqnos.Append(",");
                    }
                    seqnos.Append(num);
                    data.resetSentTime();
                    list.Add(data);
                }
            }
            }

            log.Info("Messages to be resent: " + seqnos.ToString());
            return list;
        }

        /// <summary>
        /// Ranges include both ends, so Range(3,5) acknowledges 3, 4 and 5. The whole batch is
        /// handled under one lock.
        /// </summary>
        public void acknowledged(List<Range> ackRanges)
        {
            lock (locker)
            {
                foreach (Range ack in ackRanges)
                {
                    for (long seqno = ack.Min; seqno <= ack.Max; seqno++)
                    {
                        this.doAcknowledge(seqno);
                    }
                }
            }
        }

        public void acknowledged(long sequenceNumber)
        {
            lock (locker)
            {
                this.doAcknowledge(sequenceNumber);
            }
        }

        /// <summary>
        /// Does not lock by itself, so callers must hold locker, as both acknowledged overloads do.
        /// An unknown sequence number, including one already acknowledged, throws
        /// InvalidOperationException.
        /// </summary>
        public void doAcknowledge(long sequenceNumber)
        {
            bool contains = REGISTRY.ContainsKey(sequenceNumber);
            if (contains)
            {
                DataOutboundMessage message = REGISTRY[sequenceNumber];
                REGISTRY.Remove(sequenceNumber);
                lastAck = DateTime.Now.Ticks;
                long completionTime = DateTime.Now.Ticks - message.SentTime;
                if (completionTime > maxWait)
                {
                    maxWait = completionTime;
                }
            }
            else
            {
                throw new InvalidOperationException("No message to acknowledge with sequenceNumber=" + sequenceNumber);
            }
        }

        /// <summary>
        /// A second message with a sequence number that is still registered is rejected with
        /// ArgumentException; the first one stays.
        /// </summary>
        public void register(DataOutboundMessage message)
        {
            lock (locker)
            {
                if (REGISTRY.ContainsKey(message.Message.Header.SequenceNumber) == false)
                {
                    REGISTRY.Add(message.Message.Header.SequenceNumber, message);
                }
                else
                {
                    DataOutboundMessage existing = REGISTRY[message.Message.Header.SequenceNumber];
                    throw new ArgumentException("Message registry cannot track more than 1 message with the same id. Message being added:" + message
                             + " Clashes with: " + existing.Message);

                }
            }
        }

        /// <summary>
        /// Swallows an interrupt so that doRun goes back and checks Running instead of ending with
        /// an exception.
        /// </summary>
        void sleep()
        {
            try
            {
                Thread.Sleep(CHECK_INTERVAL);
            }
            catch (ThreadInterruptedException)
            {
            }
        }

    }
}

/*
 * Reads raw frames from the connection on its own thread and feeds them into a chain of queues it
 * builds and owns. Frames go from the unmarshaller to the router. The router sends ACK frames to
 * the registry, and sends other messages to the sequencer and the acknowledger, with CONTROL
 * messages also going straight to the consumer. The sequencer passes messages on to the consumer
 * and reports gaps through informOfGap. start and close take the internal lock that doRun also
 * takes, so starting, stopping and enqueueing do not interleave.
 */
using System.Collections.Generic;
using System.Threading;
using net.zalvevex.wellania.namedpipe.messaging.command;
using net.zalvevex.wellania.namedpipe.messaging.connection;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessageReceiver : AbstractMessageServiceThread
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(MessageReceiver));

        readonly MessageUnmarshaller MessageUnmarshaller;
        readonly ConnectionManager ConnectionManager;

        readonly MessageConsumer consumer;
        readonly MessageAcknowledger acknowledger;

        readonly MessageSequencer sequencer;
        readonly MessageRouter router;

        public MessageReceiver(
            MessageService<MessageServiceTransport> messageService,
            MessageServiceCommandFactory commandFactory,
            ConnectionManager connectionManager,
            MessageCreatableFactory factory,
            ConnectionProperties properties,
            int ackIdleTimeout) : base(messageService, "ICEmessaging Receiver" )
        {

            // The consumer is created first because both the sequencer and the router take it as a
            // target.
            this.consumer = new MessageConsumer(messageService, commandFactory, factory);
            this.acknowledger = new MessageAcknowledger(messageService, properties, ackIdleTimeout);
            
            this.sequencer = new MessageSequencer(
                messageService, 
                "ICEmessaging Sequencer", 
                this.consumer,
                this.informOfGap);
            
            // The consumer is passed as the router's control target, so CONTROL messages reach it
            // directly as well as through the sequencer.
            this.router = new MessageRouter(
                messageService, 
                "ICEmessaging Router", 
                this.sequencer, 
                this.acknowledger, 
                this.consumer);

            this.MessageUnmarshaller = new MessageUnmarshaller(
                messageService, this.router);

            ConnectionManager = connectionManager;

        }

        /// <summary>
        /// Called by the sequencer with the sequence numbers it found missing; the missing-message
        /// command sends them on.
        /// </summary>
        void informOfGap(HashSet<long> missing)
        {
            this.MessageService
                .getCommand<MissingMessageCommandInvoker>()
                .inform(missing);
        }

        protected override void doRun()
        {
            try
            {
                ReceivedMessageData message;
                // Ends when the service stops running or when read returns null.
                while (Running && (message = ConnectionManager.Connection.read()) != null)
                {
                    lock (getInternalLock())
                    {
                        // Checked again under the lock, so a frame read just before close is
                        // dropped instead of being enqueued into stages that are closing.
                        if(Running)
                        {
                            MessageUnmarshaller.enqueue(message);
                        }
                        
                    }
                }
            }
            catch (ThreadInterruptedException e)
            {
                // An interrupt while still running is logged and rethrown; during shutdown it
                // simply ends the thread.
                if (Running)
                {
                    log.Info(ThreadName + " received an unexpected interrupt");
                    throw e;
                }

            }

        }

        /// <summary>
        /// Downstream stages start before the ones that feed them, and the read thread starts last,
        /// so no stage receives work before its target is running.
        /// </summary>
        public override void start()
        {
            lock (getInternalLock())
            {
                sequencer.start();
                acknowledger.start();
                consumer.start();
                router.start();
                MessageUnmarshaller.start();
                base.start(); // start the main thread
            }
        }

        /// <summary>
        /// Stops reading first and then closes the stages from the unmarshaller towards the
        /// consumer.
        /// </summary>
        public override void close()
        {
            lock (getInternalLock())
            {
                base.close();
                this.MessageUnmarshaller.close();
                router.close();
                acknowledger.close();
                sequencer.close();
                consumer.close();
            }
        }
    }
}

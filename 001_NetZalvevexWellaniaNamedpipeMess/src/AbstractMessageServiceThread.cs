/*
 * Runs a subclass's doRun() on a dedicated named thread, with the Running flag changed only under
 * an internal lock. start() refuses to start while already running and creates a new thread on
 * each start; close() clears Running and interrupts that thread, so a doRun loop that checks
 * Running and blocks interruptibly will end. Any exception escaping doRun is reported to the
 * owning message service as a broken transport.
 */
using System;
using System.Threading;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using connection.transport;
    using logging;

    public abstract class AbstractMessageServiceThread : MessageServiceThread, Closeable
    {
        public MessageService<MessageServiceTransport> MessageService { get; private set; }
        public String ThreadName { get; private set; }
        public bool Running { get; private set; }

        private readonly Object internalLock = new Object();

        private Thread thread;

        private static ILogger log = LoggerFactory.GetLogger(typeof(AbstractMessageServiceThread));

        protected AbstractMessageServiceThread(MessageService<MessageServiceTransport> messageService, String threadName)
        {
            this.MessageService = messageService;
            this.ThreadName = threadName;
            this.Running = false;
        }

        public virtual void start()
        {
            log.Info("Start called on " + ThreadName);
            lock (internalLock)
            {
                // Running is set inside the lock before the thread starts, so a concurrent second
                // start() sees it and throws.
                if (Running) throw new InvalidOperationException("Message service thread cannot be started, it is already running");
                Running = true;

                log.Info("Scheduling start on " + ThreadName);
                this.thread = new Thread(run);
                this.thread.Name = ThreadName;
                this.thread.Start();
            }
        }

        public virtual void close()
        {
            log.Info("Stop called on " + ThreadName);

            lock (internalLock)
            {
                // Calling close() before start(), or twice, does nothing because Running is
                // already false.
                if (Running)
                {
                    this.Running = false;
                    log.Info("Scheduling stop on " + ThreadName);
                    thread.Interrupt();
                }
            }
        }

        private void run()
        {
            try
            {
                log.Info(ThreadName + " thread running");
                doRun();
                log.Info(ThreadName + " thread exited");
            }
            catch (Exception e)
            {
                log.Error(ThreadName + " thread exited abnormally", e);
                try
                {
                    MessageService.transportBroken();
                }
                catch (ThreadInterruptedException)
                {
                    // close() interrupted this thread during the crash handling: the service is closing already.
                }
            }
        }

        protected abstract void doRun();

        /// <summary>
        /// Exposes the same lock start() and close() use, so a subclass can keep its work from
        /// overlapping a close.
        /// </summary>
        protected Object getInternalLock()
        {
            return internalLock;
        }
    }
}

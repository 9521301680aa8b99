/*
 * A worker-thread queue: producers call enqueue(), and the thread started by start() takes items
 * one at a time and passes each to handle(). With a comparer items leave in comparer order
 * (enqueue 5, 2, 9 and they come out 2, 5, 9); without one they leave in arrival order. queueLock
 * guards the store and pairs enqueue's Pulse with the worker's Wait, while handling runs under the
 * base thread's internal lock. Closing clears Running and empties the store, and enqueue throws
 * QueueClosedException whenever the queue is not running.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using connection.transport;
    using exception;
    using logging;

    public abstract class AbstractMesssageQueue<T> : AbstractMessageServiceThread, MessageActorRef<T>
    {
        private readonly Object queueLock = new Object();
        /// <summary>
        /// A SortedSet treats items the comparer ranks equal as duplicates and keeps only the
        /// first.
        /// </summary>
        private ICollection<T> store;

        private static ILogger log = LoggerFactory.GetLogger("net.zalvevex.wellania.namedpipe.messaging.AbstractMessageQueue");

        public AbstractMesssageQueue(MessageService<MessageServiceTransport> messageService, String queueName)
            : this(messageService, queueName, null)
        {
        }

        public AbstractMesssageQueue(MessageService<MessageServiceTransport> messageService, String queueName, IComparer<T> comparer)
            : base(messageService, queueName)
        {
            if (comparer != null)
                store = new SortedSet<T>(comparer);
            else
                store = new List<T>();
        }

        protected override void doRun()
        {
            try
            {
                while (Running)
                {
                    T dequeued = dequeue();

                    // Running is checked again under the lock close() takes, so an item dequeued
                    // just as close() runs is dropped rather than handled.
                    lock (getInternalLock())
                    {
                        if (Running)
                            handle(dequeued);
                    }
                }
            }
            catch (ThreadInterruptedException e)
            {
                /* Ignore a thread interrupted exception if the service was
                 * signaled to stop running as a challenge with the linux
                 * thread library causes the interrupted signal to be sent
                 * before being detected it means to stop (running = false)
                 */
                if (Running)
                {
                    log.Info(ThreadName + " received an unexpected interrupt");
                    throw e;
                }
            }
            finally
            {
                //spec required that store is emptied on shutdown.
                lock (queueLock)
                {
                    if (!Running)
                        store.Clear();
                }
            }
        }

        private T dequeue()
        {
            T dequeued = default(T);
            lock(queueLock)
            {
                dequeued = dequeue(store, queueLock);
            }
            return dequeued;
        }

        /// <summary>
        /// Called while queueLock is held, which Monitor.Wait requires; the wait releases the lock
        /// so producers can add items. Subclasses may override this to choose items differently.
        /// </summary>
        protected virtual T dequeue(ICollection<T> store, object queueLock)
        {
            if (store.Count == 0)
            {
                //wait to be notified if no elements.
                Monitor.Wait(queueLock);
            }
            T t = store.First<T>();
            store.Remove(t);
            return t;
        }

        protected abstract void handle(T dequeued);

        public virtual void enqueue(T toEnqueue)
        {
            lock(queueLock)
            {
                if (!Running) throw new QueueClosedException("Attempted to add item to closed queue");
                store.Add(toEnqueue);
                Monitor.Pulse(queueLock);
            }
        }

        /// <summary>
        /// Starting under queueLock keeps enqueue from observing a half-started queue.
        /// </summary>
        public override void start()
        {
            lock (queueLock)
            {
                base.start();
            }
        }

        /// <summary>
        /// Clearing Running and the store under queueLock means no enqueue can add an item after
        /// close.
        /// </summary>
        public override void close()
        {
            lock (queueLock)
            {
                base.close();
                store.Clear();
            }
        }
    }
}

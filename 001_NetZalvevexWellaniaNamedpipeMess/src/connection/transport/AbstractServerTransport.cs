/*
 * Runs the listening side of the server on a background thread. start launches run, which sets up
 * the listener through createConnectionImpl with retries and reports readiness once. It then
 * loops, handing each accepted client context to a thread-pool ServerNewConnectionTask for the
 * handshake. It also keeps the map from connection id to server-started transport, which the
 * handshake uses to create new connections and to find existing ones on reconnect. close marks the
 * transport not open and releases resources. Unless it is called from the run thread itself, close
 * also waits until run has left its loop.
 */
using System;
using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.exception;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.connection.transport
{
    public abstract class AbstractServerTransport 
        : AbstractTransport<ServerMessageServiceContext>, ServerTransport
    {
        private static ILogger log = LoggerFactory.GetLogger(typeof(AbstractServerTransport));

        public MessageServiceServer MessageServiceServer { get; private set; }
        /// <summary>
        /// Keyed by connection id. Entries are added by createNew, read by
        /// getServerStartedTransport and removed one at a time through closed.
        /// </summary>
        private IDictionary<int?, ServerStartedTransport> SERVER_STARTED_TRANSPORTS = new Dictionary<int?, ServerStartedTransport>();
        protected MessageProtocolContext ProtocolContext { get; private set; }
        private Object internalLock = new Object();
        protected bool Open { get; private set; }
        private bool initialized;
        private bool running;
        private Thread thread;
        /// <summary>
        /// Shared by every server transport in the process; ids are drawn from it at random rather
        /// than counted.
        /// </summary>
        private static readonly RandomNumberGenerator connectionIdGenerator = new RNGCryptoServiceProvider();

        public AbstractServerTransport(MessageServiceServer messageServiceServer, MessageProtocolContext protocolContext, ServerMessageServiceContext ctx)
            : base(ctx)
        {
            this.MessageServiceServer = messageServiceServer;
            this.ProtocolContext = protocolContext;
        }

        /// <summary>
        /// Only a call made while not open starts a thread; further calls do nothing until close
        /// has cleared Open.
        /// </summary>
        public void start()
        {
            lock (internalLock)
            {
                if (!this.Open)
                {
                    log.Info("Scheduling server transport start");
                    this.Open = true;
                    running = true;
                    thread = new Thread(this.run);
                    thread.Name = "ICEmessaging Server Start";
                    thread.Start();
                }
            }
        }

        public override void close()
        {
            lock (internalLock)
            {
                if (this.Open)
                {
                    this.Open = false;
                    cleanupResources();
                    // Waiting on the run thread itself would never end, since run is the thread
                    // that pulses. run clears running and pulses once its loop sees Open false.
                    if (running && Thread.CurrentThread != thread)
                    {
                        System.Threading.Monitor.Wait(internalLock);
                    }
                }
            }
        }

        public void run()
        {
            // Each pass rebuilds the listener and resumes accepting. After a new-client failure
            // while still open, resources are cleaned and the loop starts over. Other failures
            // close the transport, which ends the loop.
            while (this.Open)
            {
                try
                {
                    this.createConnection();
                    // Reports serverTransportReady only on the first successful pass, not after
                    // each rebuild.
                    this.initialize();
                    log.Info("Messager service server ready and waiting for new client connections");
                    this.handleClientConnections();
                }
                catch (NewClientConnectionFailedException e)
                {
                    if (this.Open)
                    {
                        cleanupResources();
                        this.MessageServiceServer.newClientConnectionFailed(e);
                    }
                }
                catch (TransportUnavailableException e)
                {
                    if (this.Open)
                    {
                        this.close();
                        this.MessageServiceServer.serverConnectionFailed(e);
                    }
                }
                catch (Exception e)
                {
                    this.close();
                    this.MessageServiceServer.serverConnectionFailed(e);
                }
            }

            lock (internalLock) {
                running = false;
                System.Threading.Monitor.PulseAll(internalLock);
            }
        }
        

        protected void initialize()
        {
            if (!this.initialized)
            {
                this.MessageServiceServer.serverTransportReady(this);
                this.initialized = true;
            }
        }
        protected abstract void createConnectionImpl();

        /// <summary>
        /// Retries createConnectionImpl on IOException with growing pauses. After
        /// MaxConnectAttempts, handleRecoverableFailedConnection throws
        /// TransportUnavailableException, which run turns into a close.
        /// </summary>
        protected void createConnection()
        {
            bool connected = false;
            int attemptNumber = 0;
            while (!connected)
            {
                try
                {
                    attemptNumber++;
                    log.Info("Creating server connection, attemp " + attemptNumber);
                    this.createConnectionImpl();
                    connected = true;
                }
                catch (IOException e)
                {
                    this.handleRecoverableFailedConnection(e, attemptNumber);
                }
            }
        }

        protected void handleClientConnections()
        {
            // Returns only through an exception from waitForClientConnection. Handshakes run on
            // the thread pool, so a slow client does not hold up the next accept.
            while (true)
            {
                log.Debug("Messager service server waiting for next client connection");
                ClientConnectionTransportContext context = waitForClientConnection();
                log.Debug("Messager service server got new client connection");
                System.Threading.ThreadPool.QueueUserWorkItem(this.createNewConnectionTask(context).execute);
                System.Threading.Thread.Sleep(1);
            }
        }
        protected abstract ClientConnectionTransportContext waitForClientConnection();

        protected virtual ServerNewConnectionTask createNewConnectionTask(ClientConnectionTransportContext context)
        {
            return new ServerNewConnectionTask(this, context, this.MessageServiceServer, ProtocolContext);
        }

        public ServerStartedTransport getServerStartedTransport(int connectionId)
        {
            if (!SERVER_STARTED_TRANSPORTS.ContainsKey(connectionId))
            {
                return null;
            }

            return SERVER_STARTED_TRANSPORTS[connectionId];
        }

        /// <summary>
        /// Dictionary.Add throws if the new transport's id is already in the map.
        /// </summary>
        public ServerStartedTransport createNew()
        {
            ServerStartedTransport newTransport = this.createNewImpl();
            SERVER_STARTED_TRANSPORTS.Add(newTransport.ConnectionId, newTransport);
            return newTransport;
        }
        public abstract ServerStartedTransport createNewImpl();

        public void closed(int? connectionId)
        {
            SERVER_STARTED_TRANSPORTS.Remove(connectionId);
        }

        /// <summary>
        /// Draws 4 random bytes and masks off the sign bit, giving an id from 0 to int.MaxValue. It
        /// draws again for 0 or for an id already in the map. For example, bytes that read as -5
        /// mask to 2147483643.
        /// </summary>
        protected int getNextConnectionId()
        {
            byte[] bytes = new byte[4];
            int id;
            do
            {
                connectionIdGenerator.GetBytes(bytes);
                id = BitConverter.ToInt32(bytes, 0) & int.MaxValue;
            }
            while (id == 0 || SERVER_STARTED_TRANSPORTS.ContainsKey(id));
            return id;
        }
    }
}

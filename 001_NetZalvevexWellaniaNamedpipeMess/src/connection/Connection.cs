/*
 * Keeps one pair of message streams working for a reader thread and writer threads across a broken
 * link. When a read fails, the input is closed and the connection manager is asked to repair the
 * link; if that repair fails, the connection is closed. When a write fails, the input is closed
 * and the writer blocks on the shared lock until the reader side has rebuilt or closed the
 * connection. buildConnection, close and the read error path all pulse that lock, which is how
 * blocked writers learn the outcome. prepareForClose marks a shutdown in progress, so later errors
 * end the loops instead of starting a repair.
 */
using System;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.exception;

namespace net.zalvevex.wellania.namedpipe.messaging.connection
{
    public class Connection
    {
        public const byte MESSAGE_SEPARATOR = 10; //'\n'
        private static ILogger log = LoggerFactory.GetLogger(typeof(Connection));

        private ConnectionManager connectionManager;
        private MessageReader messageReader;
        private MessageWriter messageWriter;
        private Stream inputStream;
        /// <summary>
        /// Guards changes to preparedForClose and closed, and is also the monitor that writers wait
        /// on until the connection is rebuilt or closed.
        /// </summary>
        private object internalLock = new object();

        private bool preparedForClose;
        /// <summary>
        /// Starts true, so read returns null and write returns false at once until buildConnection
        /// has run.
        /// </summary>
        private bool closed = true;
        private MessageProtocolContext context;

        public Connection(ConnectionManager connectionManager, MessageProtocolContext protocolContext)
        {
            this.connectionManager = connectionManager;
            this.context = protocolContext;
        }
        
        /// <summary>
        /// Called for the first connection and again after a repair. The pulse in finally wakes every
        /// writer blocked in waitForReconnect, even if the setup throws.
        /// </summary>
        public void buildConnection(Stream inputStream, Stream outputStream)
        {
            log.Info("Building connection");
            lock (internalLock)
            {
                try
                {
                    this.inputStream = inputStream;
                    // A new reader and writer are made from the context for every new stream pair,
                    // so any state held by the old ones is dropped on repair.
                    this.messageReader = context.Reader(inputStream);
                    this.messageWriter = context.Writer(outputStream);
                    this.closed = false;
                }
                finally
                {
                    System.Threading.Monitor.PulseAll(internalLock);
                }
            }
            log.Info("Connection built");
        }

        /// <summary>
        /// Retries the same message after each repair. Returns true only once a write succeeds, and
        /// false if the connection is closed or the send is abandoned first.
        /// </summary>
        public bool write(OutboundMessage outbound)
        {
            bool sent = false;
            bool sendAbandoned = false;
            while (!sent && !closed && !sendAbandoned)
            {
                
                try
                {
                    messageWriter.write(outbound.Message);
                    sent = true;
                }
                catch (Exception e)
                {
                    lock (internalLock)
                    {
                        if (!preparedForClose)
                        {
                            log.Info("Error writing message: " + outbound, e);
                            // Closing the input makes the reader's blocked read fail, and that
                            // failure is what starts the repair in read.
                            closeInput();
                            // wait until reader detects the problem and tries to reconnect
                            sendAbandoned = waitForReconnect();
                        }
                        else
                        {
                            log.Debug("Error writing message while prepared for close: " + outbound, e);
                            sendAbandoned = true;
                        }
                    }
                }
            }
            return sent;
        }

        /// <summary>
        /// Must be called while holding internalLock, because Monitor.Wait releases it during the
        /// wait and takes it back on waking. Returns true when the wake came from close, telling
        /// write to give up; false means try again on the rebuilt writer.
        /// </summary>
        private bool waitForReconnect()
        {
            log.Info("Waiting for connection to be repaired");
            // Block until read thread has repaired connection
            System.Threading.Monitor.Wait(internalLock);

            log.Info("Connection repaired=" + (!closed));
            return closed; // return true/abandon if close has been called by user thread
        }

        /// <summary>
        /// Blocks until a message arrives. A null from the reader is treated like end of stream, so
        /// it goes through the same repair path. Returns null when the connection is closed or the
        /// read is abandoned.
        /// </summary>
        public ReceivedMessageData read()
        {
            ReceivedMessageData message = null;
            bool readAbandoned = false;
            while (message == null && !closed && !readAbandoned)
            {
                try
                {
                    message = messageReader.read();
                    if (message == null) throw new EndOfStreamException();
                }
                catch (Exception e)
                {
                    lock (internalLock)
                    {
                        try
                        {

                            closeInput();
                            // end of stream, client has closed their input, or timeout on read
                            if (preparedForClose)
                            {
                                log.Warn("Reader down, while prepared for close");
                                connectionManager.connectionTerminatedDuringClose();
                                readAbandoned = true;
                            }
                            else if (!preparedForClose && !closed)
                            {
                                log.Warn("Message receive error", e);
                                // A false result means the link could not be restored, so the
                                // connection is closed, which also sets closed for any waiting
                                // writers.
                                readAbandoned = !connectionManager.repairConnection();
                                if (readAbandoned)
                                {
                                    close();
                                }
                            }
                            else
                            {
                                // Reached when close has already run; the loop then ends because
                                // closed is true.
                                log.Info("Connection read end of stream");
                            }
                        }
                        finally
                        {
                            // Always wakes every writer blocked in waitForReconnect, whichever
                            // branch ran.
                            System.Threading.Monitor.PulseAll(internalLock);
                        }
                    }
                }
            }

            return message;
        }

        private void closeInput()
        {
            close(this.inputStream, "inputStream");
        }

        /// <summary>
        /// Only sets the flag. From then on, read and write failures end their loops instead of
        /// repairing.
        /// </summary>
        public void prepareForClose()
        {
            log.Info("Preparing for close");
            lock (internalLock)
            {
                this.preparedForClose = true;
            }
            log.Info("Prepared for close");
        }

        /// <summary>
        /// Also called from read while internalLock is already held, which works because the
        /// monitor is reentrant for the same thread. Closing the input unblocks the reader, and the
        /// pulse wakes waiting writers, whose waitForReconnect then returns true.
        /// </summary>
        public void close()
        {
            log.Info("Closing");
            lock (internalLock)
            {
                try
                {
                    if (!this.preparedForClose)
                    {
                        prepareForClose();
                    }
                    this.closed = true;
                    closeInput();
                }
                finally
                {
                    System.Threading.Monitor.PulseAll(internalLock);
                }
            }
            log.Info("Closed");
        }

        /// <summary>
        /// An IOException while closing is only logged, so close can still finish and pulse. A null
        /// stream is just logged as already closed.
        /// </summary>
        private  void close(Stream stream, String name)
        {
            try
            {
                if (stream != null)
                {
                    log.Info("Closing " + name);
                    stream.Close();
                }
                else log.Info(name + " already closed");
            }
            catch (IOException e)
            {
                log.Warn("Error closing " + name, e);
            }
        }
    }
}

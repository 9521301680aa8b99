using System;
using System.Collections.Generic;
using WebSocketSharp;

namespace Assets.IxvoVo.Scripts.Multiplayer.Transport {
    /// <summary>
    /// Implements the web socket client protocol as a Transport.  Only binary messages are accepted.
    /// </summary>

    public class WebSocketTransport : Transport {

        /// <summary>
        /// Host of the web socket server.
        /// </summary>
        private string host;

        /// <summary>
        /// Monitored port to the specified Ixvovo Transport Server.
        /// </summary>
        private int port;


        /// <summary>
        /// Context path of the web socket uri.
        /// </summary>
        private string contextPath;


        /// <summary>
        /// The actual websocket supplied by WebSocketSharp, which provides the connection interface on the
        /// client side.
        /// </summary>
        private WebSocket webSocket;

        /// <summary>
        /// Determines if the connection has been established.
        /// </summary>
        private bool connected;

        /// <summary>
        /// Messages are queued from the socket's event thread and taken off in Read, and both
        /// sides lock on the queue.
        /// </summary>
        private Queue<byte[]> buffer = new Queue<byte[]>();

        private object internalLock = new object();
        /// <summary>
        /// The flag is set by open, close or error. It means that at least one of these happened,
        /// not that the connection succeeded.
        /// </summary>
        private bool signalled;

        public WebSocketTransport(string host, int port, string contextPath) {
            this.host = host;
            this.port = port;
            this.contextPath = contextPath;
        }

        private string GetWebSocketUri() {
            return "ws://" + host + ":" + port + "/" + contextPath + "/";
        }

        /// <inheritdoc />
        public byte[] Read() {
            lock (buffer) {
                if(buffer.Count > 0) {
                    return buffer.Dequeue();
                }
                return null;
            }
        }

        /// <inheritdoc />
        public void Write(byte[] b, int len) {
            // Only the first len bytes are sent.
            byte[] data = b;
            if (len < b.Length) {
                data = new byte[len];
                Array.Copy(b, data, len);
            }
            webSocket.Send(data);
        }

        /// <inheritdoc />
        public ushort GetPort() {
            return (ushort)port;
        }

        /// <inheritdoc />
        public void Start() {
            webSocket = new WebSocket(GetWebSocketUri());
            webSocket.OnOpen += OnOpen;
            webSocket.OnMessage += OnMessage;
            webSocket.OnClose += OnClose;
            webSocket.OnError += OnError;
            webSocket.Connect();
            // This waits for open, error or close. connected is set only by OnOpen, so an error or
            // close here leads to the IOException below.
            WaitForConnect();
            if(!connected) {
                throw new System.IO.IOException("Error during web socket connect");
            }
        }

        /// <inheritdoc />
        public void Close() {
            if (webSocket != null) {
                try {
                    webSocket.Close();
                }
                catch(Exception e) {
                    UnityEngine.Debug.LogError("Error closing web socket: " + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        public void OnOpen(object sender, EventArgs e) {
            connected = true;
            Signalled();
        }

        public void WaitForConnect() {
            lock (internalLock) {
                // Checking the flag under the lock catches a signal that fired before the wait
                // started. Without it the wait would hang.
                if (!signalled) {
                    // There is no timeout, so this blocks until one of the callbacks fires.
                    System.Threading.Monitor.Wait(internalLock);
                }
            }
        }

        public void OnMessage(object sender, MessageEventArgs e) {
            if (e.IsBinary) {
                lock (buffer) {
                    buffer.Enqueue(e.RawData);
                }
            }
            else {
                // A text frame throws here, on the socket's event thread, rather than being passed
                // to Read.
                throw new InvalidOperationException("Web socket transport only accepts binary data");
            }
        }

        public void OnClose(object sender, CloseEventArgs e) {
            UnityEngine.Debug.Log("Client web socket closed received: statusCode=" + e.Code + ", reason=" + e.Reason);
            Signalled();
        }

        public void OnError(object sender, ErrorEventArgs e) {
            // This assumes e.Exception is not null; when it is null, this line throws instead of
            // logging.
            UnityEngine.Debug.LogError("Client web socket error received: " + e.Message + "\n" + e.Exception.StackTrace);
            Signalled();
        }

        private void Signalled() {
            lock (internalLock) {
                signalled = true;
                System.Threading.Monitor.Pulse(internalLock);
            }
        }
    }
}

/*
 * Base class for a listener that accepts incoming connection requests on a fixed TCP port. Each
 * request is parsed into an IxvoVoEndpointDescription and handed to registered callbacks.
 * Subclasses implement StartListening and StopListening. AttemptToStartListening subscribes the
 * caller's callback before starting, so a callback is always registered before any request can
 * arrive. A subclass reports each parsed request through NotifyReceivedConnectionRequest. The
 * static fields define the message framing: header, version, a two-byte size, the contents, then a
 * footer.
 */
namespace IxvoVo.Discovery {
    public abstract class ConnectionRequestService {

        protected const ushort CONNECTION_REQUEST_PORT = 31816;

        protected static readonly byte[] MAGIC_NUMBER_HEADER = new byte[] { 0x1C, 0xEC }; // ICE
        protected static readonly byte[] VERSION_NUMBER = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        protected static readonly byte[] MAGIC_NUMBER_FOOTER = new byte[] { 0xE3, 0x13 };

        // Assume the metadata stuff is the same for the listening side and initiator.
        protected static readonly int CONTENTS_OFFSET_START = MAGIC_NUMBER_HEADER.Length + VERSION_NUMBER.Length + 2; // 2 is for the size of the packet.
        protected static readonly int CONTENTS_OFFSET_END = MAGIC_NUMBER_FOOTER.Length;

        /// <summary>
        /// Works out to 8 + 2 = 10 bytes of framing around the contents. These initializers read
        /// the lengths of the arrays above, and static fields initialize in textual order, so the
        /// arrays must stay declared before them.
        /// </summary>
        protected static readonly int METADATA_SIZE = CONTENTS_OFFSET_START + CONTENTS_OFFSET_END;

        public static ConnectionRequestService Instance = null;

        // Network Service
        // ===============

        public delegate void ReceivedConnectionRequestCallback(IxvoVoEndpointDescription serverDescription);
        public event ReceivedConnectionRequestCallback receivedConnectionRequestCallbacks;

        protected bool isListening = false;

        /// <summary>
        /// Each call adds the callback again before starting, so calling twice registers it twice
        /// and it fires twice per request.
        /// </summary>
        public void AttemptToStartListening(ReceivedConnectionRequestCallback receivedConnectionRequestCallback) {
            this.receivedConnectionRequestCallbacks += receivedConnectionRequestCallback;
            StartListening();
        }

        protected abstract void StartListening();
        public abstract void StopListening();

        /// <summary>
        /// Invokes every subscriber synchronously on the caller's thread; it relies on at least one
        /// subscriber, which AttemptToStartListening guarantees before listening begins.
        /// </summary>
        public void NotifyReceivedConnectionRequest(IxvoVoEndpointDescription serverDescription) {
            this.receivedConnectionRequestCallbacks(serverDescription);
        }
    }
}

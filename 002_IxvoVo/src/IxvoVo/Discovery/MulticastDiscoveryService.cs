/*
 * Base class for announcing this device on the network through a multicast group and port.
 * Subclasses implement StartBroadcasting and StopBroadcasting and share the isBroadcasting flag
 * with their send loop. The public entry point, AttemptToStartBroadcasting, defers to
 * StartBroadcasting. SelfDescription holds the endpoint data each announcement carries. The static
 * arrays and offsets define the announcement framing: header, version, two-byte body length, body,
 * footer.
 */
namespace IxvoVo.Discovery
{
    public abstract class MulticastDiscoveryService {
        protected const string MULTICAST_GROUP_ADDRESS_STRING = "239.9.4.16";
        protected const ushort MULTICAST_DISCOVERY_PORT = 9416;

        protected static readonly byte[] ANNOUNCEMENT_MAGIC_NUMBER_HEADER = new byte[] { 0x1C, 0xED }; // ICE
        protected static readonly byte[] ANNOUNCEMENT_VERSION_NUMBER = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        protected static readonly byte[] ANNOUNCEMENT_MAGIC_NUMBER_FOOTER = new byte[] { 0xE3, 0x12 };

        // Assume the metadata stuff is the same for the listening side and initiator.
        protected static readonly int ANNOUNCEMENT_CONTENTS_OFFSET_START = ANNOUNCEMENT_MAGIC_NUMBER_HEADER.Length + ANNOUNCEMENT_VERSION_NUMBER.Length + 2; // 2 is for the body length
        protected static readonly int ANNOUNCEMENT_CONTENTS_OFFSET_END = ANNOUNCEMENT_MAGIC_NUMBER_FOOTER.Length;

        /// <summary>
        /// Works out to 2 + 4 + 2 + 2 = 10 bytes of framing. Static fields initialize in textual
        /// order, and these sums read the array lengths, so the arrays must stay declared above
        /// them.
        /// </summary>
        protected static readonly int ANNOUNCEMENT_METADATA_SIZE = ANNOUNCEMENT_CONTENTS_OFFSET_START + ANNOUNCEMENT_CONTENTS_OFFSET_END;

        /// <summary>
        /// Starts null; nothing in this class assigns it.
        /// </summary>
        public static MulticastDiscoveryService Instance = null;

        /// <summary>
        /// Local Endpoint Description
        /// </summary>
        public IxvoVoEndpointDescription SelfDescription;

        protected bool isBroadcasting;

        // Transmitting
        // ------------

		/// <summary>
		/// Starts broadcasting its own IxvoVoEndpointDescription over the network. Other devices 
		/// on the network listening for announcements might potentially be able to connect to this 
		/// device.
		/// </summary>
		protected abstract void StartBroadcasting();

		/// <summary>
		/// Stops broadcasting its IxvoVoEndpointDescription over the network if it was currently
		/// doing so.
		/// </summary>
		public abstract void StopBroadcasting();

		/// <summary>
		/// Starts broadcasting announcements in order to let other devices that are listening 
		/// know that this device is up.
		/// </summary>
		public void AttemptToStartBroadcasting() {
			// Calls the abstract StartBroadcasting directly.
			StartBroadcasting();
		}
    }
}

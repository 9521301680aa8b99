namespace net.zalvevex.wellania.namedpipe.messaging
{
	using Operation = message.Operation;
	using MessageData = message.MessageData;
	using MessageFrameFlag = message.MessageFrameFlag;
	using Metadata = message.Metadata;
	using Proxy = proxy.Proxy;
    using Message = message.Message;
    using DataOutboundMessage = message.io.DataOutboundMessage;
    using Range = message.Range;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// IMessageSender -- An interface for the message service and transport to send messages
    /// and message lifecycle control (ACKing) information.
    /// </summary>
    public interface IMessageSender
    {
        /// <summary>
        /// Acknowledges a range of messages sent from the other side.
        /// </summary>
        void acknowledgeRanges(List<Range> ackRanges);

        /// <summary>
        /// Acknowledges an individual message received from the other side. This message gets sent
        /// over the wire.
        /// </summary>
		void acknowledge(Message messageToAck);

        /// <summary>
        /// Resends a message gets sent over the wire.
        /// </summary>
        void resend(DataOutboundMessage outbound);

        /// <summary>
        /// Sends a API message to the other side.  This message gets sent over the
        /// the wire.
        /// </summary>
		void send(Proxy proxy, Operation operation, MessageData data,
				Metadata metadata);

        /// <summary>
        /// Sends a message over the message service and transport
        /// </summary>
        /// <param name="proxy">Proxy that sent the message</param>
        /// <param name="operation">Operation of the message</param>
        /// <param name="data">Message data contents</param>
        /// <param name="type">Message Frame Flag</param>
        /// <param name="metadata">Message metadata</param>
		void send(Proxy proxy, Operation operation, MessageData data,
				MessageFrameFlag type, Metadata metadata);

	}

}

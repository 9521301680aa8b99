namespace net.zalvevex.wellania.namedpipe.messaging
{
	using DataOutboundMessage = message.io.DataOutboundMessage;
	using Range = message.Range;
	using System;
	using System.Collections.Generic;

    /// <summary>
    /// IMessageRegistry -- interface describing the message registry functions for sending
    /// and receiving messages.
    /// </summary>
	public interface IMessageRegistry
	{
        /// <summary>
        /// Called when a list of ranges of messages have been successfully acknowledged by the other side. 
        /// The range objects will create a range between low and high sequence 
        /// numbers that have been ACKed.
        /// </summary>
		void acknowledged(List<Range> ackRanges);

        /// <summary>
        /// Called when a single sequence number has been acknowledged for a message.
        /// </summary>
		void acknowledged(long sequenceNumber);

        /// <summary>
        /// Called when registering a message that has just been sent on the
        /// message service.
        /// </summary>
		void register(DataOutboundMessage message);

        /// <summary>
        /// Returns a list of messages and resets the sent time on that message to
        /// now. This will also purge the messages from the MessageRegistry.
        /// </summary>
		IList<DataOutboundMessage> retrieveAndResetSentTime(IList<long> toRetrieve);
	}
}

namespace net.zalvevex.wellania.namedpipe.messaging
{
	/// <summary>
	/// AcknowledgementMode -- enumeration describing what mode the message server
	/// should use for ACKing incoming messages. 
	/// 
	/// SINGULAR - Every incoming message would be individually ACKed
	/// 
	/// BOOKMARK - Batch acknowledgement of incoming messages
	/// </summary>
	public enum AcknowledgementMode
	{
		/// <summary>
		/// SINGULAR sends one ACK per message; BOOKMARK acknowledges incoming messages in ranges.
		/// </summary>
		SINGULAR, BOOKMARK
	}
}

/*
 * Internal exception that wraps an underlying cause together with a message about a forged command
 * failure.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.exception
{
	
	internal class ForgedCommandException : System.Exception
	{
		public ForgedCommandException(string message, System.Exception cause) : base(message, cause)
		{
		}
	}

}

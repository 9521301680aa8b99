/*
 * Exception carrying only a message, for a command type that offers no suitable methods.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.exception
{

	public class ForgedCommandClassNoSuitableMethodsException : System.Exception
	{
		public ForgedCommandClassNoSuitableMethodsException(string message) : base(message)
		{
		}
	}

}

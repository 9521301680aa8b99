/*
 * Exception with a message for a type that is not recognised as a forged command type.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.exception
{

	public class ForgedCommandUnknownTypeException : System.Exception
	{
		public ForgedCommandUnknownTypeException(string message) : base(message)
		{
		}
	}

}

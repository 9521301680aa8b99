/*
 * Exception for a type that cannot act as a forged command, such as a class given where an
 * interface is needed.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.exception
{

	public class ForgedCommandInvalidTypeException : System.Exception
	{
		public ForgedCommandInvalidTypeException(string message) : base(message)
		{
		}
	}

}

/*
 * Exception for a complex type that cannot be used, raised either with just a message or with the
 * underlying cause attached.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.exception
{

	public class ForgedCommandInvalidComplexTypeException : System.Exception
	{
		public ForgedCommandInvalidComplexTypeException(string message) : base(message)
		{
		}
		public ForgedCommandInvalidComplexTypeException(string message, System.Exception e) : base(message, e)
		{
		}
	}

}

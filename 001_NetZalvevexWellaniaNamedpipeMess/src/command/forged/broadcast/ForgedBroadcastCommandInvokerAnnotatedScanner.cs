/*
 * Tells the shared annotated-type scanner to look for the broadcast invoker attribute; all other
 * scanning behaviour comes from the base.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast
{

	using ForgedBroadcastCommandInvoker = net.zalvevex.wellania.namedpipe.messaging.command.forged.broadcast.attribute.ForgedBroadcastCommandInvoker;

	internal class ForgedBroadcastCommandInvokerAnnotatedScanner : AbstractForgedAnnotatedScanner
	{
		protected override System.Type getForgedAnnotationClass()
		{
			return typeof(ForgedBroadcastCommandInvoker);
		}
	}

}

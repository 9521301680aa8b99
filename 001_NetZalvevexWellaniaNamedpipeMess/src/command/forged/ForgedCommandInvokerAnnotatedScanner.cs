/*
 * Tells the base scanner that types marked ForgedCommandInvoker are the ones to scan as invokers.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal class ForgedCommandInvokerAnnotatedScanner : AbstractForgedAnnotatedScanner
	{

		protected override Type getForgedAnnotationClass()
		{
			return typeof(ForgedCommandInvoker);
		}
	}

}

/*
 * Tells the base scanner that types marked ForgedComplexType are the ones to scan.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged
{
	internal class ForgedComplexTypeAnnotatedScanner : AbstractForgedAnnotatedScanner
	{
		protected override Type getForgedAnnotationClass()
		{
			return typeof(ForgedComplexType);
		}
	}

}

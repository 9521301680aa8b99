/*
 * Marker attribute for methods; it carries no data of its own.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute
{
	using System;

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class ForgedCommandMethod : System.Attribute
	{
	}

}

/*
 * Marker attribute for classes treated as complex types; it holds no data.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute
{
	using System;

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ForgedComplexType : System.Attribute
	{
	}

}

/*
 * Attribute that marks a field as an element of a complex type and can give it a Name.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute
{
	using System;

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class ForgedComplexElement : System.Attribute
	{
		public static string UNASSIGNED_NAME = "[unassigned]";

		private string name;

		public ForgedComplexElement()
		{
			// Name keeps the "[unassigned]" sentinel until an attribute usage sets it as a named
			// argument.
			this.name = UNASSIGNED_NAME;
		}

		public virtual string Name
		{
			get
			{
				return name;
			}
			set
			{
				this.name = value;
			}
		}
	}

}

/*
 * Attribute that marks a class with one command name, set in the constructor and read later
 * through Name.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute
{
	using System;

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ForgedCommandInvokeable : System.Attribute
	{
		public string Name {get; private set;}

		public ForgedCommandInvokeable(string name)
		{
			this.Name = name;
		}
	}

}

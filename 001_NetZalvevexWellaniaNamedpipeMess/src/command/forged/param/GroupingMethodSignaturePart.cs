/*
 * Describes a named parameter or return value whose type is a grouping, such as a list or an
 * array. Marshalling under that name is handed to the grouping type.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
	using NullSafe = net.zalvevex.wellania.namedpipe.util.NullSafe;

	public class GroupingMethodSignaturePart : AbstractMethodSignaturePart
	{
		private GroupingMethodSignaturePartType parameterType;

		public GroupingMethodSignaturePart(string name, GroupingMethodSignaturePartType parameterType) : base(name)
		{
			this.parameterType = parameterType;
		}

		public override void addToData(object arg, MessageDataBuilder data)
		{
			parameterType.addToData(getName(), arg, data);
		}

		public override object retrieveFromData(MessageData data)
		{
			return parameterType.retrieveFromData(getName(), data);
		}

		public override MethodSignaturePartType getMethodSignaturePartType()
		{
			return parameterType;
		}

		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			// Only the grouping type feeds the hash, giving 31 * 1 + h, which is 31 + h.
			result = prime * result + NullSafe.GetHashCode(this.parameterType);
			return result;
		}

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}

			// The cast assumes base.Equals has already returned false for null or for another
			// class; otherwise it throws InvalidCastException.
			GroupingMethodSignaturePart other = (GroupingMethodSignaturePart)obj;
			return object.Equals(this.parameterType, other.parameterType);
		}
	}

}

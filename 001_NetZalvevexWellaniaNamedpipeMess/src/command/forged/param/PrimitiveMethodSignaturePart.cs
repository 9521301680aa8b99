/*
 * Describes a named parameter or return value of a primitive type. Writing and reading under that
 * name is handed to the primitive type's marshaller.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	using MessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
	using MessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
	using NullSafe = net.zalvevex.wellania.namedpipe.util.NullSafe;

	public class PrimitiveMethodSignaturePart : AbstractMethodSignaturePart
	{
		private PrimitiveMethodSignaturePartType parameterType;

		public PrimitiveMethodSignaturePart(string name, PrimitiveMethodSignaturePartType parameterType) : base(name)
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
			// Combines the base hash with the type's hash: 31 * base + h.
			int result = base.GetHashCode();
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
			PrimitiveMethodSignaturePart other = (PrimitiveMethodSignaturePart)obj;
			return object.Equals(this.parameterType, other.parameterType);
		}
	}

}

/*
 * Holds a return part and ordered parameter parts, with value equality defined over both.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
	using System.Linq;
	using NullSafe = net.zalvevex.wellania.namedpipe.util.NullSafe;

	public class MethodSignature
	{
		private MethodSignaturePart returnType;
		private MethodSignaturePart[] parameters;

		public MethodSignature(MethodSignaturePart returnType, MethodSignaturePart[] parameters)
		{
			this.returnType = returnType;
			this.parameters = parameters;
		}

		public MethodSignaturePart getReturnType()
		{
			return returnType;
		}

		public MethodSignaturePart[] getParameters()
		{
			return parameters;
		}

		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			// Example: the hash is 31 * (31 + hr) + hp, which is 961 + 31 * hr + hp.
			result = prime * result + NullSafe.GetHashCode(this.returnType);
			result = prime * result + NullSafe.ArrayHashCode(parameters);
			return result;
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			if (this.GetType() != obj.GetType())
			{
				return false;
			}

			MethodSignature other = (MethodSignature)obj;
			// Parameters must match in order, element by element, using each part's Equals, so the
			// same parts in a different order are unequal.
			return object.Equals(this.returnType, other.returnType) && parameters.SequenceEqual(other.parameters);
		}
	}
}

/*
 * Creates array groupings for primitive element types.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{

	public class PrimitiveArrayTypeFactory : AbstractArrayTypeFactory
	{
		public override GroupingMethodSignaturePartType createNewGrouping(MethodSignaturePartType genericType)
		{
			PrimitiveArrayMethodSignaturePartType primitiveArrayMethodSignaturePartType = new PrimitiveArrayMethodSignaturePartType();
			// The cast throws InvalidCastException for a non-primitive element, so
			// isValidGroupingClass has to accept the type first.
			primitiveArrayMethodSignaturePartType.setType((PrimitiveMethodSignaturePartType)genericType);
			return primitiveArrayMethodSignaturePartType;
		}

		public override bool isValidGroupingClass(System.Type clazz, MethodSignaturePartType genericType)
		{
			// Adds a primitive-element requirement to the base array check, so arrays of complex
			// elements fail here.
			return base.isValidGroupingClass(clazz, genericType) && genericType is PrimitiveMethodSignaturePartType;
		}
	}

}

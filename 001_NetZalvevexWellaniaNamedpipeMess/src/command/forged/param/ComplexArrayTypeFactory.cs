/*
 * Creates ComplexArrayMethodSignaturePartType groupings for array classes.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public class ComplexArrayTypeFactory : AbstractArrayTypeFactory
    {
        public override GroupingMethodSignaturePartType createNewGrouping(MethodSignaturePartType genericType)
        {
            var result = new ComplexArrayMethodSignaturePartType();
            result.setType(genericType);
            return result;
        }

        public override bool isValidGroupingClass(Type clazz, MethodSignaturePartType genericType)
        {
            // Arrays whose element type is a PrimitiveMethodSignaturePartType are rejected, so
            // this factory accepts only non-primitive element types.
            var result = base.isValidGroupingClass(clazz, genericType) && !(genericType is PrimitiveMethodSignaturePartType);
            return result;
        }
    }
}

/*
 * Array grouping whose reported class is the array type built from its element type.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractArrayMethodSignaturePartType : AbstractGroupingMethodSignaturePartType
    {
        public override Type getMethodSignaturePartTypeClass()
        {
            // A zero-length instance is created only to obtain the array Type; an element class of
            // double gives double[].
            var arrayType = Array.CreateInstance(getType().getMethodSignaturePartTypeClass(), 0).GetType();
            return arrayType;
        }
    }
}

/*
 * Base for factories that accept any array class as a grouping; the element type argument is not
 * consulted.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractArrayTypeFactory : AbstractCollectionTypeFactory
    {
        public override bool isValidGroupingClass(Type clazz, MethodSignaturePartType genericType)
        {
            var result = clazz.IsArray;
            return result;
        }
    }
}

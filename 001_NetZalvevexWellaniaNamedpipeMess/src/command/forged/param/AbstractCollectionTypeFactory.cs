/*
 * Contract for grouping factories: decide whether a class can be grouped for a given element type,
 * and create the matching grouping around that element type.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    public abstract class AbstractCollectionTypeFactory : GroupingTypeFactory
    {
        public abstract GroupingMethodSignaturePartType createNewGrouping(MethodSignaturePartType genericType);
        public abstract bool isValidGroupingClass(Type clazz, MethodSignaturePartType genericType);
    }
}

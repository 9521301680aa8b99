namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    /// <summary>
    /// GroupingTypeFactory -- factory for grouping types, which are method signature
    /// parts with more than one parameter
    /// </summary>
    public interface GroupingTypeFactory
    {
        /// <summary>
        /// Checks that a collection class can hold elements of the given part type.
        /// </summary>
        bool isValidGroupingClass(System.Type clazz, MethodSignaturePartType genericType);
        GroupingMethodSignaturePartType createNewGrouping(MethodSignaturePartType genericType);
    }
}

namespace net.zalvevex.wellania.namedpipe.messaging.command.forged.param
{
    /// <summary>
    /// GroupingMethodSignaturePartType -- method signature part with more than
    /// one parameter.  Used for strongly typeing the collections that are allowed
    /// with the forged commands.
    /// </summary>
    public interface GroupingMethodSignaturePartType : MethodSignaturePartType
    {
        /// <summary>
        /// Sets the element type of the grouping.
        /// </summary>
        void setType(MethodSignaturePartType type);
    }
}

/*
 * Declares a deprecated callback that produced a MessageCreateable from a type string.
 */
namespace net.zalvevex.wellania.namedpipe.messaging
{
    using MessageCreateable = proxy.MessageCreateable;

    [System.Obsolete("Replaced by MessageCreateableFactory")]
    public interface CreateListener
    {
        [System.Obsolete]
        MessageCreateable create(string type);
    }
}

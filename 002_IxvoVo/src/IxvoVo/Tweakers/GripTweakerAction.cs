using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;

namespace net.zalvevex.icecad.tweaker
{
    /// <summary>
    /// Forged command through which the grip tweakers report to the design application: the
    /// tool set was created, a grip was dragged by a distance, a grip was moved to a point
    /// (inches, Z up).
    /// </summary>
    [ForgedCommandInvoker("GRP_TWK", false)]
    public interface GripTweakerAction
    {
        void created(long receiverId, long toolSetId);
        void gripDragged(float distance, string gripId, long selectedEntityId);
        void gripMoved(float x, float y, float z, string gripId, long selectedEntityId);
    }
}

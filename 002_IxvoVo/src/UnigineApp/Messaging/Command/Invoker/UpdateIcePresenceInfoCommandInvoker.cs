/*
 * Sends a PLAYER_PRESENCE command describing the local player: identifier, tracking area, skeleton
 * name, chosen avatar, the list of supported avatars, and audio state.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class UpdateIcePresenceInfoCommandInvoker : AbstractCommandInvoker
    {

        public UpdateIcePresenceInfoCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "PLAYER_PRESENCE";
        }

        public void updateIcePresenceInfo(long flurryIdentifier, string trackingAreaName, string skeletonName, string avatarChoice, string[] supportedAvatars, string audioState)
        {
            // Only the identifier and tracking area are logged; the other values are sent without
            // logging.
            Debug.Log("Updating ICE presence info: " + flurryIdentifier + " " + trackingAreaName);
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            // All six fields are always written, so null strings or a null array reach the builder
            // unchanged.
            dataBuilder.putLong("FID", flurryIdentifier);
            dataBuilder.putString("TAN", trackingAreaName);
            dataBuilder.putString("SKN", skeletonName);
            dataBuilder.putString("AVC", avatarChoice);
            dataBuilder.putStringArray("AVATARS", supportedAvatars);
            dataBuilder.putString("AUDIO_STATE", audioState);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }
}

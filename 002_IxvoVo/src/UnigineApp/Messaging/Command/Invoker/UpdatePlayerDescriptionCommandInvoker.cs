/*
 * Sends a PLAYER_DESC command describing a player. It carries the unique id and identifier, the
 * player and device types as enum names, an optional colour, and the host flag and handedness from
 * Settings. It also carries the device's unique id and name from SystemInfo.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using IxvoVo.Multiplayer;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;
    using UnityEngine;

    class UpdatePlayerDescriptionCommandInvoker : AbstractCommandInvoker
    {

        public UpdatePlayerDescriptionCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "PLAYER_DESC";
        }

        public void updatePlayerDescription(long uniqueId, string identifier, PlayerType playerType, DeviceType deviceType, float[] color)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putLong("UNIQUE_ID", uniqueId);
            dataBuilder.putString("IDENTIFIER", identifier);
            // Enum.GetName sends the member's name as text; a numeric value with no defined member
            // gives null.
            dataBuilder.putString("PLAYER_TYPE", System.Enum.GetName(typeof(IxvoVo.Multiplayer.PlayerType), playerType));
            dataBuilder.putString("DT", System.Enum.GetName(typeof(IxvoVo.Multiplayer.DeviceType), deviceType));
            // The C field is left out entirely when no colour array is given.
            if (color != null) dataBuilder.putFloatArray("C", color);
            dataBuilder.putBoolean("HF", IxvoVo.Settings.isHost);
            dataBuilder.putString("DVC_ID", SystemInfo.deviceUniqueIdentifier);
            dataBuilder.putString("DN", SystemInfo.deviceName);
            dataBuilder.putString("HAND,", IxvoVo.Settings.isLeftHanded ? "left" : "right");
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}

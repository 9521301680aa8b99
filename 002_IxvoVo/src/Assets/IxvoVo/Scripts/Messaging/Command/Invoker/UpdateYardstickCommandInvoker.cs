/*
 * Sends an UPDATE_YARDSTICK message that describes a yardstick by its tracking area, its name and
 * two end points. Each Vector3 is flattened into a three-float array in x, y, z order under P1 and
 * P2.
 */
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// Allows a message to be sent to the server to request a yardstick be moved. 
    /// </summary>
    internal class UpdateYardstickCommandInvoker : AbstractCommandInvoker {

        public UpdateYardstickCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) {}

        /// <inheritdoc />
        public override string getType() {
            return "UPDATE_YARDSTICK";
        }

        public void updateYardstick(string trackingArea, string name, Vector3 pos1, Vector3 pos2) {
            MessageDataBuilder builder = new MessageDataBuilder();
            // ID joins area and name with a colon, so area "lab" and name "A" give "lab:A". TA and
            // NM repeat the two parts separately.
            builder.putString("ID", trackingArea + ":" + name);
            builder.putString("TA", trackingArea);
            builder.putString("NM", name);
            builder.putFloatArray("P1", new float[3] { pos1.x, pos1.y, pos1.z });
            builder.putFloatArray("P2", new float[3] { pos2.x, pos2.y, pos2.z });

            Proxy.Invoke(builder.build());
        }
    }
}

/*
 * Decodes an "UPD_VR_DEST" message into a name, first-flag, id, eye and direction arrays, floor
 * height, type and UI index, then queues an UpdateVRDestinationCommandTask with them.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateVRDestinationCommandInvokeable : UnigineApp.Messaging.Command.Invokeable.AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPD_VR_DEST";

        public UpdateVRDestinationCommandInvokeable() : base(TYPE)
        {
        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            // "N" carries the name, optionally followed by ":" and a boolean. For example,
            // "Lobby:true" gives name "Lobby" and isFirst true, and "Lobby" gives isFirst false.
            // Non-boolean text after the colon makes bool.Parse throw.
            string[] frags = args.getString("N").Split(new char[] { ':' });
            string name = frags[0];
            bool isFirst = frags.Length >= 2 ? bool.Parse(frags[1]) : false;
            long uid = args.getLong("ID");
            float[] eye = args.getFloatArray("EYE");
            float[] dir = args.getFloatArray("DIR");
            float floorHeight = args.getFloat("FH");
            int type = args.getInt("T");
            int uiIndex = args.getInt("UI");

            Execute(new UpdateVRDestinationCommandTask(name, uid, eye, dir, floorHeight, type, uiIndex, isFirst));
        }
    }
}

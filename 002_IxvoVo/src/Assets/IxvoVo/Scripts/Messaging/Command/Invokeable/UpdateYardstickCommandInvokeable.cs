/*
 * Handles "UPDATE_YARDSTICK" messages. It turns the two float-array endpoints into Vector3s and
 * queues an UpdateYardstickCommandTask, but only when the message's tracking area matches this
 * client's.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateYardstickCommandInvokeable : UnigineApp.Messaging.Command.Invokeable.AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPDATE_YARDSTICK";

        public UpdateYardstickCommandInvokeable() : base(TYPE)
        {
        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            Debug.Log("client UpdateYardstickCommandInvokeable.invoke called");
            // A message from another tracking area is dropped silently: no task runs and nothing
            // is written to the reply.
            if (global::IxvoVo.Settings.areTrackingAreasTheSame(args.getString("TA"), global::IxvoVo.Settings.getTrackingAreaName()))
            {
                string name = args.getString("NM");
                // P1 and P2 must each hold at least three floats, read as x, y, z.
                float[] pos1 = args.getFloatArray("P1");
                float[] pos2 = args.getFloatArray("P2");
                Vector3 p1 = new Vector3(pos1[0], pos1[1], pos1[2]);
                Vector3 p2 = new Vector3(pos2[0], pos2[1], pos2[2]);

                Execute(new UpdateYardstickCommandTask(name, p1, p2));
            }
        }
    }
}

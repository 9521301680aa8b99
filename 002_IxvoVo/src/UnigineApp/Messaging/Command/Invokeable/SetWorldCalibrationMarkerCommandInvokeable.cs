/*
 * Handles SET_WORLD_CAL_MARKER: invoke unpacks an entity id, a three-component position, a heading
 * and a description, and passes them through a SetWorldCalibrationMarkerTask to
 * EntityManager.Instance.InitializeWorldCalibrationMarker.
 */
using UT = UnityEngine.Assertions.Assert;
using System;
using NPMessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
using NPMessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class SetWorldCalibrationMarkerCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "SET_WORLD_CAL_MARKER";

        public SetWorldCalibrationMarkerCommandInvokeable() : base(TYPE)
        {
        }

        public override void invoke(NPMessageData args, NPMessageDataBuilder returned)
        {
            string id = args.getString("Id");
            long entityId = args.getLong("EID");
            // O is a float array whose first three entries become x, y and z; with fewer than
            // three entries IndexOutOfRangeException is thrown here, before any task is built, and
            // entries past the third are ignored.
            float[] pos = args.getFloatArray("O");
            float x = pos[0];
            float y = pos[1];
            float z = pos[2];
            float heading = args.getFloat("H");
            string description = args.getString("D");
            

            Execute(new SetWorldCalibrationMarkerTask(entityId, x, y, z, heading, description));
        }
    }

    public class SetWorldCalibrationMarkerTask : AbstractUnityTask
    {
        public long id;
        public float x, y, z, heading;
        public String description;

        public SetWorldCalibrationMarkerTask()
        {
        }

        /// <summary>
        /// id holds the entity id taken from EID; the heading and description are stored exactly as
        /// received.
        /// </summary>
        public SetWorldCalibrationMarkerTask(long id, float x, float y, float z, float heading, string description)
        {
            this.id = id;
            this.x = x;
            this.y = y;
            this.z = z;
            this.heading = heading;
            this.description = description;
        }

        public override void Execute()
        {
            EntityManager.Instance.InitializeWorldCalibrationMarker(id, x, y, z, heading, description);
        }
    }

}

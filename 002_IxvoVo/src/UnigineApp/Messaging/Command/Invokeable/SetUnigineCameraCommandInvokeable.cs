/*
 * Turns a SET_U_CAM message into a camera task: invoke reads a camera position (PX, PY, PZ), a
 * target point (TX, TY, TZ) and a field of view (F) as separate floats, and hands them in that
 * order to the inherited Execute as a SetUnigineCameraTask.
 */
using UT = UnityEngine.Assertions.Assert;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;
using UnityEngine.UI;
using UnigineApp.Messaging.Command.Invokeable;
namespace UnigineApp.Messaging.Command.Invokeable
{
    public class SetUnigineCameraCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "SET_U_CAM";

        public SetUnigineCameraCommandInvokeable() : base(TYPE)
        {
        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            // Position and target arrive as six scalar floats rather than arrays, so each
            // component is read from its own key.
            float camPosX = args.getFloat("PX");
            float camPosY = args.getFloat("PY");
            float camPosZ = args.getFloat("PZ");
            float camTargetX = args.getFloat("TX");
            float camTargetY = args.getFloat("TY");
            float camTargetZ = args.getFloat("TZ");
            float fov = args.getFloat("F");

            Execute(new SetUnigineCameraTask(camPosX, camPosY, camPosZ, camTargetX, camTargetY, camTargetZ, fov));
        }
    }

    public class SetUnigineCameraTask : AbstractUnityTask
    {
        public float camPosX;
        public float camPosY;
        public float camPosZ;
        public float camTargetX;
        public float camTargetY;
        public float camTargetZ;
        public float fov;

        public SetUnigineCameraTask()
        {
        }

        /// <summary>
        /// Copies the seven values unchanged; the argument order is position, then target, then
        /// field of view, matching the call in invoke.
        /// </summary>
        public SetUnigineCameraTask(float camPosX, float camPosY, float camPosZ, float camTargetX, float camTargetY, float camTargetZ, float fov)
        {
            this.camPosX = camPosX;
            this.camPosY = camPosY;
            this.camPosZ = camPosZ;
            this.camTargetX = camTargetX;
            this.camTargetY = camTargetY;
            this.camTargetZ = camTargetZ;
            this.fov = fov;
        }

        public override void Execute()
        {
        }
    }

}

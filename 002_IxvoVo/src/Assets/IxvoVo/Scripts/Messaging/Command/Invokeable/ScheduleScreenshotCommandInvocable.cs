/*
 * Schedules a screenshot from an SCH_SCR message. invoke reads an id, an optional location array,
 * a field of view, integer dimensions and boolean options, then wraps them in a
 * ScheduleScreenshotCommandTask. The task forwards all five values to
 * ScreenshotManager.Instance.scheduleScreenshot, but only when the client type is NORMAL_3D; other
 * clients drop the request.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;


namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class ScheduleScreenshotCommandInvocable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "SCH_SCR";
        private const string MSG_ID = "ID";
        private const string MSG_LOCATION = "L";
        private const string MSG_DIM = "D";
        private const string MSG_OPTS = "O";
        private const string MSG_FOV = "F";


        public ScheduleScreenshotCommandInvocable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            long id = args.getLong(MSG_ID);
            // Location is optional: when the L key holds no float array, it stays null and is
            // passed on as null.
            float[] location = null;
            if (args.containsFloatArray(MSG_LOCATION))
            {
                location = args.getFloatArray(MSG_LOCATION);
            }
            // Field of view, dimensions and options have no presence check and are read
            // unconditionally.
            float fov = args.getFloat(MSG_FOV);
            int[] dim = args.getIntArray(MSG_DIM);
            bool[] opts = args.getBooleanArray(MSG_OPTS);

            Execute(new ScheduleScreenshotCommandTask(id, location, fov, dim, opts));
        }

    }

    public class ScheduleScreenshotCommandTask : AbstractUnityTask
    {

        long id;
        float[] location;
        int[] dim;
        bool[] opts;
        float fov;


        public ScheduleScreenshotCommandTask(long id, float[] location, float fov, int[] dim, bool[] opts)
        {
            this.id = id;
            this.location = location;
            this.fov = fov;
            this.dim = dim;
            this.opts = opts;

        }

        public override void Execute()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                ScreenshotManager.Instance.scheduleScreenshot(id, location, fov, dim, opts);
            }
        }

    }

}

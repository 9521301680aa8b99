/*
 * Records the current ICE file name sent in a FILE_NAME message, together with any tracking areas
 * that may come with it. invoke reads F_NAME and an optional PTA string array into a
 * SetIceFileNameCommandTask. When executed, the task stores the name in Settings, marks
 * EntityManager as unsafe to render and refreshes the window title.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class SetIceFileNameCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "FILE_NAME";

        public SetIceFileNameCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {

            string fileName = args.getString("F_NAME");

            // Stays null when the message has no PTA string array; the task checks for that before
            // using it.
            string[] possibleTrackingAreas = null;

            if (args.containsStringArray("PTA"))
            {
                possibleTrackingAreas = args.getStringArray("PTA");
            }

            Execute(new SetIceFileNameCommandTask(fileName, possibleTrackingAreas));
        }

    }

    public class SetIceFileNameCommandTask : AbstractUnityTask
    {
        string fileName;
        string[] possibleTrackingAreas;

        public SetIceFileNameCommandTask(string fileName, string[] possibleTrackingAreas)
        {
            this.fileName = fileName;
            this.possibleTrackingAreas = possibleTrackingAreas;
        }

        public override void Execute()
        {
            Settings.IceFileName = fileName;
            EntityManager.Instance.SetUnsafeToRender();

            // Tracking areas are accepted only while SceneManager.allowTrackingAreaChanges is
            // true, and the flag is cleared even when no PTA array came. Only the first such
            // message after the flag is set can change the areas.
            if (global::IxvoVo.SceneManager.allowTrackingAreaChanges)
            {
                global::IxvoVo.SceneManager.allowTrackingAreaChanges = false;
                if (possibleTrackingAreas != null)
                {
                    Settings.updatePossibleTrackingAreas(possibleTrackingAreas);
                    global::IxvoVo.Multiplayer.MultiplayerManager.Instance.fixTrackingArea();
                }
            }
            global::IxvoVo.ApplicationUIState.UpdateWindowTitle();
        }

    }

}

/*
 * Relays progress-bar commands from PROGRESS messages to ProgressBar.Instance. invoke ignores the
 * message unless the direct ICE connection is on and the client is the normal 3D client. It then
 * reads the COMMAND string and creates one of four nested tasks: show a message, start with a
 * goal, update the current value, or stop. Each task stores at most one value and makes a single
 * ProgressBar call when executed.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class ProgressCommandInvocable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "PROGRESS";

        private const string KEY_COMMAND = "COMMAND";

        private const string COMMAND_DISPLAY_MESSAGE = "DISPLAY_MESSAGE";
        private const string COMMAND_START_PROGRESS = "START";
        private const string COMMAND_UPDATE_PROGRESS = "UPDATE";
        private const string COMMAND_END_PROGRESS = "END";

        private const string PARAM_MESSAGE = "P_MESSAGE";
        private const string PARAM_GOAL = "P_GOAL";
        private const string PARAM_PROGRESS = "P_PROGRESS";



        public ProgressCommandInvocable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {

            if (!Settings.connectDirectlyToICE || ClientChooser.GetClientType() != ClientChooser.ClientType.NORMAL_3D)
            {
                return;
            }

            // Commands are compared with ==, which compares string content; a command matching
            // none of the four constants is ignored without a reply.
            string command = args.getString(KEY_COMMAND);

            if (command == COMMAND_DISPLAY_MESSAGE)
            {
                Execute(new DisplayProgressMessageTask(args.getString(PARAM_MESSAGE)));
            }
            else if (command == COMMAND_START_PROGRESS)
            {
                // Only START reads P_GOAL and only UPDATE reads P_PROGRESS, both as ints, so a
                // message for one command does not need the other command's parameter.
                Execute(new StartProgressTask(args.getInt(PARAM_GOAL)));
            }
            else if (command == COMMAND_UPDATE_PROGRESS)
            {
                Execute(new UpdateProgressTask(args.getInt(PARAM_PROGRESS)));
            }
            else if (command == COMMAND_END_PROGRESS)
            {
                Execute(new StopProgressTask());
            }
        }



        public class DisplayProgressMessageTask : AbstractUnityTask
        {
            string message;

            public DisplayProgressMessageTask(string message)
            {
                this.message = message;
            }

            public override void Execute()
            {
                ProgressBar.Instance.displayInfo(message);
            }
        }

        /// <summary>
        /// The goal and progress values are passed through exactly as sent; any relation between
        /// them is left to ProgressBar.
        /// </summary>
        public class StartProgressTask : AbstractUnityTask
        {
            int progressGoal;

            public StartProgressTask(int progressGoal)
            {
                this.progressGoal = progressGoal;
            }

            public override void Execute()
            {
                ProgressBar.Instance.startProgress(progressGoal);
            }
        }

        public class UpdateProgressTask : AbstractUnityTask
        {
            int currentProgress;

            public UpdateProgressTask(int currentProgress)
            {
                this.currentProgress = currentProgress;
            }

            public override void Execute()
            {
                ProgressBar.Instance.updateProgress(currentProgress);
            }
        }

        public class StopProgressTask : AbstractUnityTask
        {
            public override void Execute()
            {
                ProgressBar.Instance.stopProgress();
            }
        }

    }
}

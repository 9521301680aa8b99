/*
 * Reads an integer window rectangle from "X", "Y", "W" and "H" in a "MOVE_WIN" message and queues
 * a MoveWindowTask with SceneManager.ScheduleTask; the task decides whether the window moves.
 */
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class MoveWindowCommandInvocable : AbstractUnityCommandInvokeable {
        
        public const string TYPE = "MOVE_WIN";

        public MoveWindowCommandInvocable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            int x = args.getInt("X");
            int y = args.getInt("Y");
            int width = args.getInt("W");
            int height = args.getInt("H");
            
            SceneManager.ScheduleTask(new MoveWindowTask(x, y, width, height));
        }
    }
}

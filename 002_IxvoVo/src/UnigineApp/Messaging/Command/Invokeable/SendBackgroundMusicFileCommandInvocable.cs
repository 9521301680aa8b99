/*
 * Reads a file name and raw bytes from a "BGMFILE" message and queues a SetBackgroundMusicTask
 * with SceneManager.ScheduleTask, which later passes both to
 * SoundManager.Instance.SetBackgroundMusic.
 */
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class SendBackgroundMusicFileCommandInvocable : AbstractUnityCommandInvokeable {

        public const string TYPE = "BGMFILE";

        public SendBackgroundMusicFileCommandInvocable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            string filename = args.getString("FILENAME");
            byte[] data = args.getBytes("RAW");
            SceneManager.ScheduleTask(new SetBackgroundMusicTask(filename, data));
        }
    }
}

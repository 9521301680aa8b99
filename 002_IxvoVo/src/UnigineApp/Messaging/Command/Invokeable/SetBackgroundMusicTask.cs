/*
 * When run, passes the stored file name and byte array to
 * SoundManager.Instance.SetBackgroundMusic; the parameterless constructor leaves both null.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    internal class SetBackgroundMusicTask : AbstractUnityTask {

        public string filename;
        public byte[] data;

        public SetBackgroundMusicTask(string filename, byte[] data) {
            this.filename = filename;
            this.data = data;
        }
        public SetBackgroundMusicTask() { }

        public override void Execute() {
            SoundManager.Instance.SetBackgroundMusic(filename, data);
        }
    }
}

/*
 * Carries a level string and a name string set by its only constructor, which takes both.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class LoadLevelTask : AbstractUnityTask {

        public string level;
        public string name;

        public LoadLevelTask(string level, string name) {
            this.level = level;
            this.name = name;
        }

        public override void Execute() {
            
        }
    }
}

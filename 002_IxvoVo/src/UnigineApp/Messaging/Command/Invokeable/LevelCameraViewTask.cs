/*
 * Carries the double pcnt, which LevelCameraViewCommandInvokeable fills from the "P" field.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class LevelCameraViewTask : AbstractUnityTask {

        public double pcnt;

        public LevelCameraViewTask(double pcnt) {
            this.pcnt = pcnt;
        }

        public override void Execute() {
            
        }
    }
}

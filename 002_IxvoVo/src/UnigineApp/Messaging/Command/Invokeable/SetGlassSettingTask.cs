/*
 * Carries the setting number and value read from a "SET_GLASS" message; the parameterless
 * constructor leaves both at zero.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetGlassSettingTask : AbstractUnityTask {

        public int setting;
        public double value;

        public SetGlassSettingTask() { }
        public SetGlassSettingTask(int setting, double value) {
            this.setting = setting;
            this.value = value;
        }

        public override void Execute() {
        }
    }
}

/*
 * Carries the parameterIndex and value pair read from a "SET_AMB_OCC" message; the parameterless
 * constructor leaves both at zero.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetAmbientOcclusionSettingsTask : AbstractUnityTask {

        public int parameterIndex;
        public double value;

        public SetAmbientOcclusionSettingsTask() { }
        public SetAmbientOcclusionSettingsTask(int parameterIndex, double value) {
            this.parameterIndex = parameterIndex;
            this.value = value;
        }

        public override void Execute() {
        }
    }
}

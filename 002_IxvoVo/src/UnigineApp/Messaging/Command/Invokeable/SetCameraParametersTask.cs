/*
 * Holds position and target arrays and a fov value in private fields set only by the constructor;
 * the parameterless constructor leaves the arrays null and fov zero.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetCameraParametersTask : AbstractUnityTask {

        private float[] pos;
        private float[] target;
        private float fov;

        public SetCameraParametersTask() { }
        public SetCameraParametersTask(float[] pos, float[] target, float fov) {
            this.pos = pos;
            this.target = target;
            this.fov = fov;
        }

        public override void Execute() {
        }
    }
}

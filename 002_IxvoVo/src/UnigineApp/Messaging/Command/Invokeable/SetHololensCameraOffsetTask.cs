/*
 * Carries the x, y and z doubles of a camera offset; the parameterless constructor leaves all
 * three at zero.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetHololensCameraOffsetTask : AbstractUnityTask {

        public double x;
        public double y;
        public double z;

        public SetHololensCameraOffsetTask() { }
        public SetHololensCameraOffsetTask(double x, double y, double z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override void Execute() {
        }
    }
}

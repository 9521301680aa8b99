/*
 * Carries an origin position as x, y and z floats plus a rotation float; the parameterless
 * constructor leaves all four at zero.
 */
namespace UnigineApp.Messaging.Command.Invokeable {
    
    public class SetIceWorldOriginTask : AbstractUnityTask {

        public float x;
        public float y;
        public float z;
        public float rotation;

        public SetIceWorldOriginTask() { }
        public SetIceWorldOriginTask(float x, float y, float z, float rotation) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.rotation = rotation;
        }

        public override void Execute() {
        }
    }
}

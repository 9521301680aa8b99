/*
 * Carries a location name with its x, y and z floats; the parameterless constructor leaves the
 * name null and the coordinates zero.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetIceWorldLocationTask : AbstractUnityTask {

        public string name;
        public float x;
        public float y;
        public float z;

        public SetIceWorldLocationTask() { }
        public SetIceWorldLocationTask(string name, float x, float y, float z) {
            this.name = name;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override void Execute() {
            
        }
    }
}

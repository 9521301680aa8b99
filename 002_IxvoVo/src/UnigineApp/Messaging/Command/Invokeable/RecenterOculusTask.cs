/*
 * Task with no state; only a parameterless constructor is declared.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class RecenterOculusTask : AbstractUnityTask {

        public RecenterOculusTask() { }

        public override void Execute() {
        }
    }
}

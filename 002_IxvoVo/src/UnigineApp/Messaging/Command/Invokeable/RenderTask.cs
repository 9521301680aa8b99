/*
 * Stateless task; only a parameterless constructor is declared.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class RenderTask : AbstractUnityTask {

        public RenderTask() { }

        public override void Execute() {
        }
    }
}

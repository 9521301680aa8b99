/*
 * Stateless task; only a parameterless constructor is declared.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class ResetCompositeSubtractionBackgroundTask : AbstractUnityTask {

        public ResetCompositeSubtractionBackgroundTask() { }

        public override void Execute() {
        }
    }
}

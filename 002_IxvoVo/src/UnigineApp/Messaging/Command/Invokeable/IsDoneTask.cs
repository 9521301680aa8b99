/*
 * Synchronous task that writes ApplicationStateManager.Instance.isDone() into the reply builder
 * under key "D"; the builder and the done event are handed to the base class.
 */
using System.Threading;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class IsDoneTask : AbstractSynchronousUnityTask {

        public IsDoneTask(MessageDataBuilder returned, AutoResetEvent done) : base(returned, done) { }
        public IsDoneTask() { }

        protected override void doExecute(MessageDataBuilder returned) {
            bool isDone = ApplicationStateManager.Instance.isDone();
            returned.putBoolean("D", isDone);
        }
    }
}

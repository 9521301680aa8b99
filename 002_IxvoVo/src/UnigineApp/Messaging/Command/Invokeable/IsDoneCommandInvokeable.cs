/*
 * Answers an "IS_DONE" request through the synchronous base class: getTask wraps the reply builder
 * and the done event in an IsDoneTask, which fills in the answer.
 */
using System.Threading;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class IsDoneCommandInvokeable : AbstractSynchronousUnityCommandInvokeable {

        public const string TYPE = "IS_DONE";

        public IsDoneCommandInvokeable() : base(TYPE) { }

        protected override UnityTask getTask(MessageData args, MessageDataBuilder returned, AutoResetEvent done) {
            return new IsDoneTask(returned, done);
        }
    }
}

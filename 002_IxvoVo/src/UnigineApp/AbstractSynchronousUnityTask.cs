/*
 * Base for tasks whose body fills a shared reply builder and then signals an event. Another thread
 * waiting on that event can read the reply once the task has run.
 */
namespace UnigineApp
{

    using System.Threading;
    using net.zalvevex.wellania.namedpipe.messaging.message;

    public abstract class AbstractSynchronousUnityTask : AbstractUnityTask
    {

        private readonly MessageDataBuilder returned;
        private readonly AutoResetEvent done;

        protected abstract void doExecute(MessageDataBuilder returned);

        public AbstractSynchronousUnityTask(MessageDataBuilder returned, AutoResetEvent done)
        {
            this.returned = returned;
            this.done = done;
        }

        /// <summary>
        /// With this constructor both fields stay null, and Execute calls done.Set(), so Execute
        /// needs the other constructor.
        /// </summary>
        public AbstractSynchronousUnityTask()
        {
        }

        public override void Execute()
        {
            doExecute(returned);
            // The event is set only after doExecute returns; if doExecute throws, the signal is
            // not sent.
            done.Set();
        }

    }
}

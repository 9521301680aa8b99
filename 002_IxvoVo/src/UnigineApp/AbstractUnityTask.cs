/*
 * Base for tasks that supply their work through a single abstract Execute method.
 */
namespace UnigineApp
{

    using net.zalvevex.wellania.namedpipe.messaging.message;

    public abstract class AbstractUnityTask : UnityTask
    {

        public abstract void Execute();

    }
}

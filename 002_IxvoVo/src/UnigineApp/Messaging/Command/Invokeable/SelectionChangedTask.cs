/*
 * Forwards the selected entity ids of a "SEL_CHNG" message. The handler reads the long array under
 * "IDS" and executes a SelectionChangedTask, which passes that same array reference to
 * EntityManager.Instance.SelectionChanged.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class SelectionChangedCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "SEL_CHNG";

        public SelectionChangedCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            long[] ids = args.getLongArray("IDS");

            Execute(new SelectionChangedTask(ids));
        }
    }
    public class SelectionChangedTask : AbstractUnityTask {

        public long[] ids;

        public SelectionChangedTask(long[] ids) {
            this.ids = ids;
        }

        public override void Execute() {
            EntityManager.Instance.SelectionChanged( ids );
        }
    }
}

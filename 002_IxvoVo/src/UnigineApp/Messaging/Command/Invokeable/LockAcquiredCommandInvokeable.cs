/*
 * On a "PLYR_LK_ACQD" message, logs its arrival and calls ConnectionManager.Instance.LockAcquired
 * directly inside invoke, without creating a task or reading any field.
 */
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class LockAcquiredCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "PLYR_LK_ACQD";

        public LockAcquiredCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            Debug.Log("Received lock acquired command");
            ConnectionManager.Instance.LockAcquired();
        }
    }
}

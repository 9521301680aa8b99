/*
 * Passes a generic key and value pair from an UNC_GEN_CMD message on to the entity manager. invoke
 * reads two strings, "K" and "V", and wraps them in an UpdateGenericCommandTask. When run, the
 * task calls EntityManager.Instance.updateGenericData with them, the same call
 * UpdateGenericDataTask makes for plain key and value messages.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;


namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UncachedGenericCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UNC_GEN_CMD";
        private const string MSG_KEY = "K";
        private const string MSG_VALUE = "V";

        public UncachedGenericCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            string key = args.getString(MSG_KEY);
            string value = args.getString(MSG_VALUE);

            Execute(new UpdateGenericCommandTask(key, value));
        }

    }

    public class UpdateGenericCommandTask : AbstractUnityTask
    {
        string key;
        string value;
        public UpdateGenericCommandTask(string key, string value)
        {
            this.key = key;
            this.value = value;
        }


        public override void Execute()
        {
            EntityManager.Instance.updateGenericData(key, value);
        }
    }
}

/*
 * Forwards a key and value from an UPD_GSD message to the entity manager as data coming from the
 * server. invoke reads the strings "K" and "V" into an UpdateGenericServerDataCommandTask. That
 * task calls EntityManager.Instance.updateGenericDataFromServer, not the updateGenericData call
 * that the other generic-data tasks use.
 */
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateGenericServerDataCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPD_GSD";

        public UpdateGenericServerDataCommandInvokeable() : base(TYPE)
        {

        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            string key = args.getString("K");
            string value = args.getString("V");

            Execute(new UpdateGenericServerDataCommandTask(key, value));
        }

    }

    public class UpdateGenericServerDataCommandTask : AbstractUnityTask
    {
        string key;
        string value;
        public UpdateGenericServerDataCommandTask(string key, string value)
        {
            this.key = key;
            this.value = value;
        }


        public override void Execute()
        {
            EntityManager.Instance.updateGenericDataFromServer(key, value);
        }
    }

}

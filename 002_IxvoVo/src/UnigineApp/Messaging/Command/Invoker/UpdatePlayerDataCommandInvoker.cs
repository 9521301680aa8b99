/*
 * Sends an UPDATE_PLAYER command with a player id and a single key/value pair joined into one
 * string.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class UpdatePlayerDataCommandInvoker : AbstractCommandInvoker
    {

        public UpdatePlayerDataCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "UPDATE_PLAYER";
        }

        public void sendPlayerData(string id, string key, string value)
        {
            Debug.Log("Updating Player " + key + " = " + value);
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putString("ID", id);
            // Key "color" with value "red" gives "color=red". A null key or value concatenates as
            // empty, so a null value gives "color=". The text is not escaped.
            dataBuilder.putString("DATA", key + "=" + value);
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}

/*
 * Updates one property of a multiplayer participant from an UPDATE_PLAYER message. invoke reads a
 * player id and a key=value string and creates an UpdatePlayerCommandTask. That task converts the
 * id to a long and calls MultiplayerManager.UpdatePlayerLocally only when a manager instance
 * exists.
 */
using System;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdatePlayerDataCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPDATE_PLAYER";
        

        public UpdatePlayerDataCommandInvokeable() : base(TYPE)
        { }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            string id = args.getString("ID");
            // DATA is split on '=', so "color=red" gives key "color" and value "red"; without any
            // '=', reading the value index throws IndexOutOfRangeException.
            string[] keyValue = args.getString("DATA").Split('=');
            
            Execute(new UpdatePlayerCommandTask(id,keyValue[0], keyValue[1]));
        }
    }

    public class UpdatePlayerCommandTask : AbstractUnityTask
    {
        string id;
        string key;
        string value;

        public UpdatePlayerCommandTask(string id, string key, string value)
        {
            this.id = id;
            this.key = key;
            this.value = value;
        }

        public override void Execute()
        {
            if (global::IxvoVo.Multiplayer.MultiplayerManager.Instance != null)
            {
                // Int64.Parse throws FormatException when the id string is not a number.
                global::IxvoVo.Multiplayer.MultiplayerManager.Instance.UpdatePlayerLocally(System.Int64.Parse(id), key, value);
            }
        }
    }
}

/*
 * Creates handlers for incoming commands by type name. Only the tree-update type is recognised;
 * any other name, including null, returns null.
 */
namespace Remote_Property_Editor.Messaging
{
    using System;
    using Invokeable;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    public class MessageFactory : CreateListener
    {

        public MessageCreateable create(string type)
        {
            MessageCreateable instance = null;

            if (UpdatePropertyEditorTreeCommandInvokeable.TYPE.Equals(type))
            {
                instance = new UpdatePropertyEditorTreeCommandInvokeable();
            }

            return instance;
        }

    }
}

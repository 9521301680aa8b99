/*
 * Says whether a payload type is one of the two control commands, missing-message or ping.
 */
using net.zalvevex.wellania.namedpipe.messaging.command;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessageControl
    {

        public static string MISSING = MissingMessageCommandInvokeable.TYPE;
        public static string PING = PingCommandInvokeable.TYPE;

        public static bool isControl(string type)
        {
            // A null type throws NullReferenceException here.
            return type.Equals(MISSING) || type.Equals(PING);
        }
    }
}

/*
 * Reports a play or stop change for a named item over the message service. playbackChanged builds
 * a two-field message and sends it under the PLY_CH type, with false passed as the base response
 * flag. NM holds the name and TYPE holds PLAY or STOP.
 */
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// Allows a message to be sent to cause an entity to change its playback state (play/stop)
    /// </summary>
    public class PlaybackChangedCommandInvoker : AbstractCommandInvoker {

        // [constants]
        private const string TYPE = "PLY_CH";
        private const string MSG_NAME = "NM";
        private const string MSG_TYPE = "TYPE";
        private const string PLAY_TYPE = "PLAY";
        private const string STOP_TYPE = "STOP";
        
        public PlaybackChangedCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, false) {}

        public void playbackChanged(string name, bool playing) {
            MessageDataBuilder builder = new MessageDataBuilder();
            builder.putString(MSG_NAME, name);
            // The bool maps to one of two fixed strings: true sends PLAY and false sends STOP.
            builder.putString(MSG_TYPE, playing ? PLAY_TYPE : STOP_TYPE);
            Proxy.Invoke(builder.build());
        }


        /// <inheritdoc />
        public override string getType() {  return TYPE;  }
    }
}

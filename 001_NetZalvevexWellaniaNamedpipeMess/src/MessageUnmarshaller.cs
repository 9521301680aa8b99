/*
 * Takes raw received message data off its queue, parses it into a Message on its own worker
 * thread, and hands the result to the router queue. On the way it retags invoked control commands
 * as CONTROL frames.
 */
using System;

using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.logging;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging
{

    class MessageUnmarshaller : AbstractMesssageQueue<ReceivedMessageData>
    {

        private static ILogger log = LoggerFactory.GetLogger(typeof(MessageUnmarshaller));

        private readonly AbstractMesssageQueue<Message> router;

        public MessageUnmarshaller(MessageService<MessageServiceTransport> messageService, AbstractMesssageQueue<Message> router) :
          base(messageService, "MelmeVia Unmarshaller")
        {
            this.router = router;
        }

        protected override void handle(ReceivedMessageData data)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("Received: " + data);
            }

            Message message = data.parse();

            // An API frame whose payload is an invoked control type is rebuilt as a CONTROL frame
            // with the same proxy ID, sequence number and payload. The rebuilt header carries no
            // ack ranges.
            if (message.Header.Type == MessageFrameFlag.API &&
                    MessageControl.isControl(message.Payload.Type) &&
                    message.Payload.Operation == Operation.CMD_INVOKE)
            {
                message = new Message(new Header(message.Header.ProxyId, message.Header.SequenceNumber,
                  MessageFrameFlag.CONTROL), message.Payload);
            }

            this.router.enqueue(message);
        }
    }
}

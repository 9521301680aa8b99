/*
 * Base for protocol contexts: it keeps the protocol given at construction and returns it from
 * getMessageProtocol. Subclasses must supply the readers and writers for the client and server
 * handshake steps and for ordinary messages, each built over a given stream.
 */
using System.IO;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    public abstract class AbstractMessageProtocolContext : MessageProtocolContext
    {
        private MessageProtocol protocol;

        public AbstractMessageProtocolContext(MessageProtocol protocol)
        {
            this.protocol = protocol;
        }

        public MessageProtocol getMessageProtocol()
        {
            return protocol;
        }
        public abstract MessagingReader<HandshakeResponse> ClientVerificationReader(Stream stream);
        public abstract MessagingWriter<HandshakeRequest> ClientVerificationWriter(Stream stream);
        public abstract MessageReader Reader(Stream stream);
        public abstract MessagingReader<HandshakeRequest> ServerVerificationReader(Stream stream);
        public abstract MessagingWriter<HandshakeResponse> ServerVerificationWriter(Stream stream);
        public abstract MessageWriter Writer(Stream stream);
    }
}

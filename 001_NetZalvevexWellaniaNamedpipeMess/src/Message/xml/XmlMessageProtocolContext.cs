/*
 * Supplies the XML flavour of the protocol's stream readers and writers. There are handshake
 * readers and writers for the server and client sides, a message reader, and a message writer.
 * Each call wraps the given stream in a new object, and the caller keeps ownership of the stream.
 * The XmlSerializer supplied at construction is shared by every message reader and data writer
 * this context creates, while the handshake and ack classes do not receive it.
 */
using System.IO;
using System.Xml.Serialization;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.message.xml;
using net.zalvevex.wellania.namedpipe.messaging.message.xml.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml
{

    class XmlMessageProtocolContext : AbstractMessageProtocolContext
    {

        private XmlSerializer xmlSerializer;

        public XmlMessageProtocolContext(MessageProtocol protocol,
            XmlSerializer xmlSerializer) : base (protocol)
        {
            this.xmlSerializer = xmlSerializer;
        }

        public override MessagingReader<HandshakeRequest> ServerVerificationReader(Stream stream)
        {
            return new XmlServerVerificationReader(stream);
        }

        public override MessagingWriter<HandshakeResponse> ServerVerificationWriter(Stream stream)
        {
            return new XmlServerVerificationWriter(stream);
        }

        public override MessagingWriter<HandshakeRequest> ClientVerificationWriter(Stream stream)
        {
            return new XmlClientVerificationWriter(stream);
        }

        public override MessagingReader<HandshakeResponse> ClientVerificationReader(Stream stream)
        {
            return new XmlClientVerificationReader(stream);
        }

        public override MessageReader Reader(Stream stream)
        {
            return new XmlMessageReader(this.xmlSerializer, stream);
        }

        public override MessageWriter Writer(Stream stream)
        {
            // The ack writer and the data writer are both built over the same stream, so whatever
            // either one writes lands in one byte sequence, each message ending with its own
            // newline.
            return new BifurcatedMessageWriter(new XmlAckMessageWriter(stream), new XmlDataMessageWriter(this.xmlSerializer, stream));
        }

    }
}

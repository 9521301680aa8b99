/*
 * Reads one newline-terminated line from the stream and deserializes it into a HandshakeRequest.
 */
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{
    class XmlServerVerificationReader : MessagingReader<HandshakeRequest>
    {
        private Stream stream;

        public XmlServerVerificationReader(Stream stream)
        {
            this.stream = stream;
        }

        public HandshakeRequest read()
        {
            StreamReader reader = new StreamReader(stream);
            // ReadLine returns null at end of stream, and that null is passed to deserialize as
            // is.
            string str = reader.ReadLine();
            return HandshakeRequest.deserialize(str);
        }
    }
}

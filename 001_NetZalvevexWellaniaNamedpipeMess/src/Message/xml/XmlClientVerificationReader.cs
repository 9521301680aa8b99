using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml
{
    class XmlClientVerificationReader : MessagingReader<HandshakeResponse>
    {
        private Stream stream;

        public XmlClientVerificationReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Reads exactly one newline-terminated line. The StreamReader may buffer bytes beyond that
        /// line, and those bytes are lost when the reader is discarded. A stream already at its end
        /// gives a null line.
        /// </summary>
        public HandshakeResponse read()
        {
            var reader = new StreamReader(stream);
            string line = reader.ReadLine();
            return HandshakeResponse.deserialize(line);
        }
    }
}

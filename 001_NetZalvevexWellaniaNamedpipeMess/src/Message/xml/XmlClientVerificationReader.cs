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
        /// Reads exactly one newline-terminated line, byte by byte, so no byte after it is taken
        /// from the stream. A stream already at its end gives a null line.
        /// </summary>
        public HandshakeResponse read()
        {
            var line = new System.Text.StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
                line.Append((char)b);
            return HandshakeResponse.deserialize(b == -1 && line.Length == 0 ? null : line.ToString());
        }
    }
}

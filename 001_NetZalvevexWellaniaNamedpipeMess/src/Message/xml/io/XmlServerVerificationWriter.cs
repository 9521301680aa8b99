/*
 * Sends a HandshakeResponse as one line of ASCII text, so the other end can take it with a single
 * ReadLine.
 */
using System.Text;
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{
    class XmlServerVerificationWriter : MessagingWriter<HandshakeResponse>
    {
        private Stream stream;

        public XmlServerVerificationWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void write(HandshakeResponse response)
        {
            string toWrite = HandshakeResponse.serialize(response);
            byte[] toSend = System.Text.Encoding.ASCII.GetBytes(toWrite);
            stream.Write(toSend, 0, toSend.Length);
            // Byte 10 is the ASCII line feed that ends the line.
            stream.WriteByte(10);
            // Flushing sends the bytes now rather than leaving them buffered in the stream.
            stream.Flush();
        }
    }
}

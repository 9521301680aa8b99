/*
 * Sends a handshake request as a single line. The request text comes from
 * HandshakeRequest.serialize, is encoded as ASCII and written, then followed by a newline and a
 * flush.
 */
using System.IO;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml
{

    class XmlClientVerificationWriter : MessagingWriter<HandshakeRequest>
    {
        private Stream stream;

        public XmlClientVerificationWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void write(HandshakeRequest request)
        {
            var response = HandshakeRequest.serialize(request);
            // ASCII encoding turns any character outside that range into '?'.
            byte[] data = Encoding.ASCII.GetBytes(response);
            stream.Write(data, 0, data.Length);
            // The newline marks the end of the request, and Flush pushes the bytes out now rather
            // than leaving them buffered.
            stream.WriteByte((byte) '\n');
            stream.Flush();
        }
    }
}

/*
 * Writes an acknowledgement body: AckSerialization.serialize produces the text, which is written
 * as ASCII bytes. The separator and flush come from the base write method.
 */
using System.IO;
using System.Text;
using net.zalvevex.wellania.namedpipe.messaging.message.io;
using net.zalvevex.wellania.namedpipe.messaging.message.xml;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{

    class XmlAckMessageWriter : AbstractXmlMessageWriter
    {

        public XmlAckMessageWriter(Stream stream) : base(stream) { }

        protected override void writeMessage(Message message)
        {
            var serialized = AckSerialization.serialize(message);
            byte[] data = Encoding.ASCII.GetBytes(serialized);
            stream.Write(data, 0, data.Length);
        }
    }

}

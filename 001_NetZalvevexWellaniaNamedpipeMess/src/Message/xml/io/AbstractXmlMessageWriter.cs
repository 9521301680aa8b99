/*
 * Base for the XML message writers. write has the subclass emit the message body, then appends a
 * newline separator and flushes, so every message goes out as one newline-terminated record.
 */
using System.IO;
using net.zalvevex.wellania.namedpipe.messaging.message.io;

namespace net.zalvevex.wellania.namedpipe.messaging.message.xml.io
{
    abstract class AbstractXmlMessageWriter : MessageWriter
    {

        protected Stream stream;

        public const byte MESSAGE_SEPARATOR = (byte) '\n';

        public AbstractXmlMessageWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void write(Message message)
        { 
            writeMessage(message);
            // The separator is written only after the whole body, which lets the reading side
            // split messages on it.
            stream.WriteByte(MESSAGE_SEPARATOR);
            stream.Flush();
        }

        protected abstract void writeMessage(Message message);

    }
}

using System;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /**
     * Allows splitting messages based on their header type and sending them down
     * two different output streams: Acks and Data.
     */
    class BifurcatedMessageWriter : MessageWriter
    {
        private readonly MessageWriter ack;
        private readonly MessageWriter data;

        /**
         * An acknowledge splitting writer
         * @param ack  Writer used for just acknowledges
         * @param data Writer used for data messages
         */
        public BifurcatedMessageWriter(MessageWriter ack, MessageWriter data)
        {
            this.ack = ack;
            this.data = data;
        }

        /*
         * (non-Javadoc)
         * @see net.zalvevex.wellania.namedpipe.messaging.message.io.MessageWriter#write(net.zalvevex.wellania.namedpipe.messaging.message.Message)
         */
        public void write(Message message)
        {
            // Only ACK frames go to the ack writer. Every other type, API and CONTROL included,
            // goes to the data writer.
            if (message.Header.Type == MessageFrameFlag.ACK)
            {
                ack.write(message);
            }
            else
            {
                data.write(message);
            }
        }
    }
}

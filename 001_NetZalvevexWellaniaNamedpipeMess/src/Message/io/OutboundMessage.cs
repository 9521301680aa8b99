using System.Linq;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    /**
     * Representation of a message that is sent from a client or server
     * to the other side of the connection.
     */
    public abstract class OutboundMessage
    {
        /// <summary>
        /// Set only in the constructor, so an outbound wrapper always refers to the same message.
        /// </summary>
        public Message Message { get; private set; }


        /**
         * Create a new outbound message from a {@link Message} object
         * @param message Structured message
         */
        public OutboundMessage(Message message)
        {
            this.Message = message;
        }

        /**
         * This method is called after the message is successfully written on the
         * transport stream. Certain types of messages may want to use this to
         * record that they were correctly sent to the handler.
         */
        public virtual void writtenSuccessfully()
        {

        }

        public override string ToString()
        {
            return string.Format("Message: {0}", this.Message);
        }
    }
}

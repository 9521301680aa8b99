/*
 * Orders messages in the prioritised queues of the router and acknowledger.
 */
using System;
using System.Collections.Generic;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    class MessagePrioritiser: IComparer<Message>
    {
        /// <summary>
        /// ACK frames sort before all others; within each group, lower sequence numbers come first.
        /// Example: DATA 3, ACK 9, DATA 1 orders as ACK 9, DATA 1, DATA 3.
        /// </summary>
        public int Compare(Message x, Message y)
        {
            if(x.Header.Type == MessageFrameFlag.ACK 
                && y.Header.Type != MessageFrameFlag.ACK)
            {
                return -1; 
            }else if(x.Header.Type != MessageFrameFlag.ACK
                && y.Header.Type == MessageFrameFlag.ACK)
            {
                return 1;
            }else{
                return x.Header.SequenceNumber.CompareTo(y.Header.SequenceNumber);
            }
        }
    }
}

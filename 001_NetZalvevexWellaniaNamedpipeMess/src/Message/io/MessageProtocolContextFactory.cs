/*
 * Picks the protocol context for a protocol value. XML gets a context with a new XmlSerializer for
 * XmlMessage on every call, Google Protobuf gets a protobuf context, and any other value throws
 * InvalidOperationException naming it.
 */
using net.zalvevex.wellania.namedpipe.messaging.message.protobuf;
using net.zalvevex.wellania.namedpipe.messaging.message.xml;
using System;
using System.Xml.Serialization;

namespace net.zalvevex.wellania.namedpipe.messaging.message.io
{
    class MessageProtocolContextFactory
    {

        public static MessageProtocolContext getContext(MessageProtocol protocol)
        {
            switch (protocol)
            {
                case MessageProtocol.XML:
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlMessage));
                    return new XmlMessageProtocolContext(protocol, xmlSerializer);
                case MessageProtocol.GOOGLE_PROTOBUF:
                    return new ProtobufMessageProtocolContext(protocol);
                default:
                    throw new InvalidOperationException("Unknown message protocol: " + protocol.ToString());
            }
        }
    }
}

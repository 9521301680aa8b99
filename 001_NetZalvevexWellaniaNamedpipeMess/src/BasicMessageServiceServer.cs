/*
 * Concrete message service server that adds constructor overloads: every overload without a
 * protocol argument uses MessageProtocol.GOOGLE_PROTOBUF, and every overload without a logger
 * factory passes null, which keeps the current global logger factory. The overloads taking a
 * CreateListener are marked obsolete and wrap it through the base class; the others take a
 * MessageCreatableFactory directly.
 */
using System;

namespace net.zalvevex.wellania.namedpipe.messaging
{
    using logging;
    using message.io;

    public class BasicMessageServiceServer : AbstractMessageServiceServer
    {
        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         CreateListener createListener, ServerMessageServiceContext context,
                                         MessageProtocol protocol)
            : base(messageServiceServerEventListener, createListener, context, protocol, null)
        {
        }

        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         CreateListener createListener, ServerMessageServiceContext context,
                                         MessageProtocol protocol, ILoggerFactory loggerFactory)
            : base(messageServiceServerEventListener, createListener, context, protocol, loggerFactory)
        {
        }

        /// <summary>
        /// Same as the four-argument obsolete overload with protobuf serialization fixed.
        /// </summary>
        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         CreateListener createListener, ServerMessageServiceContext context)
            : this(messageServiceServerEventListener, createListener, context, MessageProtocol.GOOGLE_PROTOBUF, null)
        {
        }

        [Obsolete("Use constructors that take a MessageCreateableFactory instead")]
        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         CreateListener createListener, ServerMessageServiceContext context,
                                         ILoggerFactory loggerFactory)
            : this(messageServiceServerEventListener, createListener, context, MessageProtocol.GOOGLE_PROTOBUF, loggerFactory)
        {
        }

        /// <summary>
        /// Preferred form when a protocol other than the default is wanted; no logger factory is
        /// installed.
        /// </summary>
        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         ServerMessageServiceContext context,
                                         MessageCreatableFactory factory, MessageProtocol protocol)
            : base(messageServiceServerEventListener, context, factory, protocol, null)
        {
        }

        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         ServerMessageServiceContext context,
                                         MessageCreatableFactory factory, MessageProtocol protocol,
                                         ILoggerFactory loggerFactory)
            : base(messageServiceServerEventListener, context, factory, protocol, loggerFactory)
        {
        }

        /// <summary>
        /// Simplest preferred form: protobuf serialization and the existing logger factory.
        /// </summary>
        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         ServerMessageServiceContext context,
                                         MessageCreatableFactory factory)
            : this(messageServiceServerEventListener, context, factory, MessageProtocol.GOOGLE_PROTOBUF, null)
        {
        }

        public BasicMessageServiceServer(MessageServiceServerEventListener messageServiceServerEventListener,
                                         ServerMessageServiceContext context,
                                         MessageCreatableFactory factory, ILoggerFactory loggerFactory)
            : this(messageServiceServerEventListener, context, factory, MessageProtocol.GOOGLE_PROTOBUF, loggerFactory)
        {
        }
    }
}

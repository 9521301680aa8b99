/*
 * Sends an outgoing command that reports a changed attribute value for one or more entities, using
 * the proxy of the invoker base class.
 */
namespace Remote_Property_Editor.Messaging.Invoker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    public class PropertyValueChangeCommandInvoker : AbstractCommandInvoker
    {
        public static readonly string TYPE = "Update Property Editor Value";

        public PropertyValueChangeCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService)
        {
        }

        /// <summary>
        /// The parameter order is ids, key, value, which differs from the listener callback's key,
        /// value, ids order.
        /// </summary>
        public void updatePropertyValue(List<long> entityIds, string attributeKey, string attributeValue)
        {
            MessageDataBuilder builder = new MessageDataBuilder();
            // Ids go out as a double array, so each long converts exactly only while its magnitude
            // is at most 2^53.
            builder.putDoubleArray("ENTITY", entityIds.Select(i => Convert.ToDouble(i)).ToArray());
            builder.putString("KEY", attributeKey);
            builder.putString("VALUE", attributeValue);
            this.Proxy.Invoke(builder.build());
        }

        public override String getType()
        {
            return TYPE;
        }

    }

}

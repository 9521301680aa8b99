/*
 * Command invoker of type REP_ABUSE that packs abuser ID, reporter ID and timestamp as longs under
 * the keys ID, RID and TIME and sends them through the base class's proxy.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;

public class ReportAbuseCommandInvoker : AbstractCommandInvoker {

    public ReportAbuseCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService,false) {
        
    }

    public override string getType() {
        return "REP_ABUSE";
    }

    public void reportAbuse(long abuserID, long reporterID, long timestamp) {

        MessageDataBuilder mdb = new MessageDataBuilder();
        mdb.putLong("ID", abuserID);
        mdb.putLong("RID", reporterID);
        mdb.putLong("TIME", timestamp);

        Proxy.Invoke(mdb.build());
    }

}

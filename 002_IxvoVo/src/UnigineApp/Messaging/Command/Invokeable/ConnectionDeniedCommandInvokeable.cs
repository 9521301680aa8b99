/*
 * Maps a numeric denial reason from the host to a ConnectionStateChangeSource and reports it
 * through ConnectionManager.ConnectionLost. This runs directly on the calling thread, without
 * scheduling a task.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;
using UnityEngine;

namespace UnigineApp.Messaging.Command.Invokeable {

public class ConnectionDeniedCommandInvokeable : AbstractUnityCommandInvokeable {
	public const string TYPE = "CONN_DENIED";

	public ConnectionDeniedCommandInvokeable() : base(TYPE)
	{
	}

	public override void invoke(MessageData args, MessageDataBuilder returned) {
		int reason = args.getInt("REASON");
		// Absent title or message keys become empty strings; only case 5 uses them.
		string customTitle = args.containsString("CST_TTL") ? args.getString("CST_TTL") : "";
		string customMessage = args.containsString("CST_MSG") ? args.getString("CST_MSG") : "";

		switch (reason) {
			case 0:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.INVALID_PIN);
				break;
			case 1:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.LOCK_NOT_ACQUIRED);
				break;
			case 2:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.KICKED);
				break;
			case 3:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.INVALID_LAYOUT);
				break;
			case 4:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.ILLEGAL_OPERATION);
				// Reason 4 also logs an error and sends an error report after marking the
				// connection lost.
				Debug.LogError("Illegal operation detected, disconnected by server");
				ApplicationStateManager.Instance.SendErrorReport("Illegal Operation Error Report");
				break;
			case 5:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.CUSTOM_REASON, customTitle, customMessage);
				break;
			// Any unknown code, such as 7 or -1, is handled like 0 and reported as INVALID_PIN.
			default:
				ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.INVALID_PIN);
				break;
		}
	}
}
}

/*
 * Handles "PIN_VERFD" by storing the unique id and any optional session fields sent with it, then
 * either reporting the connection lost or confirming it. Optional string, boolean and integer
 * fields change their setting only when present, while the tracking-area list is passed on even
 * when missing, as null. The version comparison runs last so that it sees whatever
 * ParseVersionNumber stored.
 */
using IxvoVo;
using IxvoVo.Multiplayer;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace UnigineApp.Messaging.Command.Invokeable {
    
    public class PinVerifiedCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "PIN_VERFD";

        public PinVerifiedCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            Debug.Log("Received PIN verified command");
            long id = args.getLong("UNIQ_ID");
            // Without a MultiplayerManager instance, the unique id is read but not stored.
            if(MultiplayerManager.Instance != null){
                MultiplayerManager.Instance.setUniqueSelfId(id);
            }

            if (args.containsString("FFA_MODE")) {
                // Enum.Parse here is case-sensitive and throws ArgumentException if the string
                // names no FFA_Mode_Type member.
                Settings.FFA_Mode = (Settings.FFA_Mode_Type)System.Enum.Parse(typeof(Settings.FFA_Mode_Type), args.getString("FFA_MODE"));
            }

            if (args.containsString("MAC")) {
                Settings.SessionName = args.getString("MAC").ToLower();
            }

            if (args.containsString("VERSION"))
            {
                Settings.loadTexturesCompressed = true;
                Debug.Log("Received Samurai version number " + args.getString("VERSION"));
                Settings.ParseVersionNumber(args.getString("VERSION"));

            }
            else
            {
                //Fallback case for when the samurai application doesn't send version number.
                Settings.loadTexturesCompressed = false;
            }

            if (args.containsBoolean("DEMO"))
            {
                Settings.demosAndShows = args.getBoolean("DEMO");
            }

            if (args.containsInt("PORT"))
            {
                ConnectionManager.IceFlurryPort = args.getInt("PORT");
            }

            string[] arr = null;
            if (args.containsStringArray("PTA"))
            {
                arr = args.getStringArray("PTA");
            }

            Settings.updatePossibleTrackingAreas(arr);

            // Each message ends in one outcome: a too-new or too-old version ends the connection
            // with a custom message; otherwise PINVerified proceeds.
            if (Settings.IsSamuraiVersionGreaterThanDesired())
            {
                ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.CUSTOM_REASON, "Cannot Connect", "This IxvoVo app is out of date. Please visit the App Store to update.");
            }
            else if (Settings.IsSamuraiVersionLessThanDesired())
            {
                ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.CUSTOM_REASON, "Cannot Connect", "IxvoVo Desktop is out of date. Please update ICE.");
            }
            else
            {
                ConnectionManager.Instance.PINVerified();
            }
        }
    }
}

/*
 * Applies UPD_VIVOX voice settings directly inside invoke, without creating a task: each value
 * present in the message overwrites the matching Settings property, and the voice manager is then
 * asked to reconnect.
 */
using UT = UnityEngine.Assertions.Assert;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateVivoxSettingsCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPD_VIVOX";

        public UpdateVivoxSettingsCommandInvokeable() : base(TYPE)
        {
        }

        public override void invoke(net.zalvevex.wellania.namedpipe.messaging.message.MessageData args, net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder returned)
        {
            Debug.Log("Received Update Vivox Settings command");
            // Each key is optional; an absent key leaves the current Settings value as it was, so
            // a message may update any subset of the four.
            if(args.containsInt("CD"))
            {
                Settings.VivoxConversationalDistance = args.getInt("CD");
            }
            if(args.containsInt("AD"))
            {
                Settings.VivoxAudibleDistance = args.getInt("AD");
            }
            if(args.containsFloat("FI"))
            {
                Settings.VivoxFadeIntensity = args.getFloat("FI");
            }
            if(args.containsInt("VOL"))
            {
                Settings.VivoxVolume = args.getInt("VOL");
            }
            // Reconnect runs even when no key was present, but is skipped when no
            // VivoxVoiceManager instance exists.
            if (VivoxVoiceManager.Instance != null)
            {
                VivoxVoiceManager.Instance.Reconnect();
            }
        }
    }
}

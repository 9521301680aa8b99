/*
 * Rebuilds the multiplayer roster from an UPDATE_LIST_OF_PLAYERS message. invoke reads a set of
 * parallel arrays, one entry per player with the count taken from IDENTIFIERS, builds a
 * PlayerDescription for each index, and collects them in a dictionary keyed by unique id. On a
 * composite machine it may also rewrite a player's audio channel and record the tracked player in
 * Settings. The finished dictionary travels in an UpdateListOfPlayersCommandTask to
 * MultiplayerManager.Instance.UpdatePlayerDescriptions.
 */
using System;
using System.Collections.Generic;
using NPMessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
using NPMessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;
using IxvoVo;
using IxvoVo.Multiplayer;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateListOfPlayersCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPDATE_LIST_OF_PLAYERS";

        public UpdateListOfPlayersCommandInvokeable () : base(TYPE)
		{
		}
		
        public override void invoke(NPMessageData args, NPMessageDataBuilder returned)
		{
            Debug.Log("UpdateListOfPlayersCommandInvokeable: Received UpdateListOfPlayersCommand");
            long[] uniqueIds = args.getLongArray("UNIQUE_IDS");
            string[] identifiers = args.getStringArray("IDENTIFIERS");
            string[] playerTypes = args.getStringArray("PLAYER_TYPES");
            // AC holds the colors as flat RGB triples, so it needs three floats per player.
            float[] avatarColors = args.getFloatArray("AC");
            long[] frameIds = args.getLongArray("FIDS");
            string[] deviceTypes = args.getStringArray("DTS");
            string[] trackingAreaNames = args.getStringArray("TANS");
            string[] skeletonNames = args.getStringArray("SKNS");
            string[] audioChannels = args.getStringArray("ACS");
            string[] voiceChatUsernames = args.getStringArray("VOICE_NAMES");
            // HF, FO, DVC_IDS, AUDIO_STATES and HAND are optional and become null when absent;
            // every other array is read unconditionally and needs an entry for each index below
            // IDENTIFIERS.Length.
            bool[] hmdFront = (args.containsBooleanArray("HF")) ? args.getBooleanArray("HF") : null;
            bool[] faceOutward = (args.containsBooleanArray("FO")) ? args.getBooleanArray("FO") : null;
            string[] deviceIds = (args.containsStringArray("DVC_IDS")) ? args.getStringArray("DVC_IDS") : null;
            string[] audioStates = (args.containsStringArray("AUDIO_STATES")) ? args.getStringArray("AUDIO_STATES") : null;
            string[] hand = (args.containsStringArray("HAND")) ? args.getStringArray("HAND") : null;

            Dictionary<long,PlayerDescription> updatedPlayerDescriptions = new Dictionary<long, PlayerDescription>();

            for (int i = 0; i < identifiers.Length; i++)
            {
                // Player and device types are parsed by enum name; a string that matches no member
                // makes Enum.Parse throw, which aborts the whole update before any task is
                // created.
                PlayerType playerType = (PlayerType) Enum.Parse(typeof(PlayerType), playerTypes[i]);
                // Player i's color is entries 3i to 3i+2; for i = 2 that is avatarColors[6], [7]
                // and [8].
                float[] avatarColor = { avatarColors[i * 3], avatarColors[i * 3 + 1], avatarColors[i * 3 + 2] };
                IxvoVo.Multiplayer.DeviceType dType = (IxvoVo.Multiplayer.DeviceType) Enum.Parse(typeof(IxvoVo.Multiplayer.DeviceType), deviceTypes[i]);

                bool isHMDFront = false;
                if (hmdFront != null)
                {
                    isHMDFront = hmdFront[i];
                }
                bool isFaceOutward = false;
                if (faceOutward != null)
                {
                    isFaceOutward = faceOutward[i];
                }

				// A composite machine takes over an outward-facing player in its own tracking
				// area: that player's entry in the received audioChannels array is replaced with
				// Settings.compositeMachineAvatarChoice, and the player's identifier becomes
				// Settings.compositingTrackedPlayerId. If several players qualify, the last one
				// processed is what that setting keeps.
				if (ClientChooser.GetClientType () == ClientChooser.ClientType.COMPOSITE_MACHINE 
					&& isFaceOutward 
					&& Settings.areTrackingAreasTheSame(Settings.getTrackingAreaName(), trackingAreaNames[i])) 
				{

					audioChannels [i] = Settings.compositeMachineAvatarChoice;
					Settings.compositingTrackedPlayerId = identifiers [i];
				}

                string deviceId = null;
                if (deviceIds != null)
                {
                    deviceId = deviceIds[i];
                }
                
                // Without AUDIO_STATES, each player gets the name of AudioStateType.NORMAL.
                string audioState = AudioStateType.NORMAL.ToString();
                if (audioStates != null)
                {
                    audioState = audioStates[i];
                }

                PlayerDescription playerDescription = new PlayerDescription(uniqueIds[i],
                                                                            identifiers[i],
                                                                            playerType,
                                                                            avatarColor,
                                                                            frameIds[i],
                                                                            deviceId,
                                                                            dType,
                                                                            trackingAreaNames[i],
                                                                            skeletonNames[i],
                                                                            audioChannels[i],
                                                                            voiceChatUsernames[i],
                                                                            isHMDFront,
                                                                            isFaceOutward,
                                                                            audioState,
                                                                            (hand != null) ? hand[i] : null);
                
                // Dictionary.Add throws on a repeated unique id, so two entries sharing an id
                // abort the whole message.
                updatedPlayerDescriptions.Add(playerDescription.uniqueId, playerDescription);
            }
            Debug.Log("UpdateListOfPlayersCommandInvokeable: Now have player data ready to process.");
            Execute(new UpdateListOfPlayersCommandTask(updatedPlayerDescriptions));   
        }
    }

    public class UpdateListOfPlayersCommandTask : AbstractUnityTask
    {
        /// <summary>
        /// Built entirely in invoke and handed over as is; the task does not copy it.
        /// </summary>
        private Dictionary<long, PlayerDescription> updatedPlayerDescriptions;

        public UpdateListOfPlayersCommandTask(Dictionary<long, PlayerDescription> updatedPlayerDescriptions)
        {
            this.updatedPlayerDescriptions = updatedPlayerDescriptions;
        }

        public override void Execute()
        {
            // When no MultiplayerManager instance exists, the descriptions are discarded without
            // error.
            if(MultiplayerManager.Instance != null)
            {
                MultiplayerManager.Instance.UpdatePlayerDescriptions(updatedPlayerDescriptions);
            }
        }
    }
}

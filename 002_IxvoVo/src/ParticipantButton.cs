/*
 * Drives one participant row in the multiplayer list: name, device, colour swatch, mute icon and
 * report-abuse icon for one Player. Initialize fills the row straight away. Later changes only set
 * updateRequired through PlayerUpdated, MuteClicked, Mute, Unmute or DoAbuseReport, and Update
 * then refreshes every part of the row once on the next frame. Voice blocking goes through
 * VivoxVoiceManager.Instance, which may be absent. Players whose audio state is VOICEOFGOD are
 * never toggled. Reporting goes through a yes/no dialog and then ConnectionManager.
 */
using IxvoVo;
using IxvoVo.Multiplayer;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class ParticipantButton : MonoBehaviour
    {

        public System.Action Callback;

        private static Color greenColor = new Color(17.0f / 255.0f, 242.0f / 255.0f, 167.0f / 255.0f);

        public Text ParticipantName;
        public Text Device;
        public Image IceCreamImage;
        public GameObject MuteButton;
        public Image MuteImage;
        public Sprite AutomutedSprite;
        public Sprite MutedSprite;
        public Sprite UnmutedSprite;
        public Sprite VoiceOfGodSprite;
        public Image ReportImage;
        public Sprite ReportedSprite;


        private int mParticipantId;
        private Player mPlayer;
        private ParticipantsUIActions mParent;
        bool reportedForAbuse = false;

        bool updateRequired;


        /// <summary>
        /// Must be called before Update or the mute and report handlers run, since they read
        /// mPlayer without a null check.
        /// </summary>
        public void Initialize(Player player, ParticipantsUIActions parent)
        {
            mPlayer = player;
            mParent = parent;

            float[] color = player.playerDescription.color;
            // The description colour is read as an RGB float array; only indices 0 to 2 are used
            // and alpha is forced to 1.
            IceCreamImage.color = new Color(color[0], color[1], color[2], 1.0f);

            UpdateName();
        
            // The mute control is hidden when there is no voice manager or the session is named
            // "default".
            if ((VivoxVoiceManager.Instance != null) && (!Settings.SessionName.Equals("default")))
            {
                UpdateVoiceIcon();
            }
            else
            {
                MuteButton.SetActive(false);
            }

            // Shows the report icon only when the version check passes for at least 2.0.4 and the
            // row is not the local user, so nobody can report themselves.
            if (Settings.IsSamuraiVersionGreaterThanOrEqualTo(new[] { 2, 0, 4 }) && MultiplayerManager.Instance.getUniqueSelfId() != player.playerDescription.uniqueId)
            {
                ReportImage.gameObject.SetActive(true);
            }
            else
            {
                ReportImage.gameObject.SetActive(false);
            }
        }

    public void Update()
    {
        // Batches all refreshes into one per frame, however many changes set the flag in between.
        if (updateRequired)
        {
            UpdateName();
            UpdateColor();
            UpdateVoiceIcon();
            UpdateReportAbuseIcon();
            updateRequired = false;
        }
    }

    public void PlayerUpdated(Player newPlayer)
        {
            mPlayer = newPlayer;
            updateRequired = true;
        }

        public void UpdateName()
        {
            ParticipantName.text = mPlayer.playerDescription.identifier;
            Device.text = mPlayer.playerDescription.deviceType.GetReadableString();
        }

        public void UpdateColor()
        {
            float[] color = mPlayer.playerDescription.color;
            IceCreamImage.color = new Color(color[0], color[1], color[2], 1.0f);
            // ColorBlock is a struct, so it is copied, edited and assigned back; this makes the
            // button's normal tint match the swatch.
            ColorBlock colorVar = IceCreamImage.GetComponent<Button>().colors;
            colorVar.normalColor = IceCreamImage.color;
            IceCreamImage.GetComponent<Button>().colors = colorVar;
        }

        //Report Image gets set once the image has been reported, but not otherwise unset.  This is the only function in charge of setting the report image right now
        public void UpdateReportAbuseIcon()
        {
            if(reportedForAbuse == true)
            {
                ReportImage.sprite = ReportedSprite;
            }
        }

        public long getPlayerId()
        {
            // Returns -1 when Initialize has not yet supplied a player.
            if (mPlayer != null)
            {
                return mPlayer.playerDescription.uniqueId;
            }
            else
            {
                return -1;
            }
    
        }

        public void DoCallback()
        {
            if (Callback != null) { Callback(); }
        }

        public void MuteClicked()
        {
            Debug.Log("Mute Clicked");
            // Voice-of-god participants cannot be muted; the click then only schedules a refresh.
            if ((VivoxVoiceManager.Instance != null) && (mPlayer.playerDescription.audioState != IxvoVo.Multiplayer.AudioStateType.VOICEOFGOD))
            {
                VivoxVoiceManager.Instance.ToggleBlockPlayer(mPlayer);

                // Tells the parent list that an audio state changed after the block has been
                // toggled.
                mParent.OnParticipantAudioStateChanged();
            }

            updateRequired = true;
        }
    public void Mute()
    {
        if ((VivoxVoiceManager.Instance != null) && (mPlayer.playerDescription.audioState != IxvoVo.Multiplayer.AudioStateType.VOICEOFGOD))
        {
            // Toggles only when the player is not yet blocked, so calling Mute twice leaves them
            // muted; Unmute is the mirror case.
            if (!VivoxVoiceManager.Instance.IsBlocked(mPlayer)) {
                VivoxVoiceManager.Instance.ToggleBlockPlayer(mPlayer);
            }
        }

        updateRequired = true;
    }

    public void Unmute()
    {
        if ((VivoxVoiceManager.Instance != null) && (mPlayer.playerDescription.audioState != IxvoVo.Multiplayer.AudioStateType.VOICEOFGOD))
        {
            if (VivoxVoiceManager.Instance.IsBlocked(mPlayer))
            {
                VivoxVoiceManager.Instance.ToggleBlockPlayer(mPlayer);
            }
        }

        updateRequired = true;
    }

    public bool IsMuted()
    {
        // Reports false for voice-of-god players or when there is no voice manager, whatever the
        // block state would be.
        return (VivoxVoiceManager.Instance != null) && (mPlayer.playerDescription.audioState != IxvoVo.Multiplayer.AudioStateType.VOICEOFGOD) && (VivoxVoiceManager.Instance.IsBlocked(mPlayer));
    }

    public void ReportUserClicked()
    {
        // The "no" callback does nothing; only "yes" runs DoAbuseReport.
        ApplicationUIState.showYesNoDialog("Report Abuse", "Report this user for inappropriate behavior?", DoAbuseReport, () => { return; });
    }

    private void DoAbuseReport()
    {
        ConnectionManager.Instance.ReportAbuse(mPlayer);
        //Set local state and UI, then alert the user that we have reported the user

        reportedForAbuse = true;
        //Also set the user muted if we are available to mute us, and we aren't already muted
        if ((VivoxVoiceManager.Instance != null) && (!VivoxVoiceManager.Instance.IsBlocked(mPlayer)))
        {
            VivoxVoiceManager.Instance.ToggleBlockPlayer(mPlayer);
        }
        updateRequired = true;

        ApplicationUIState.showOKDialog("Report Abuse", $"Participant '{mPlayer.playerDescription.identifier}' has been reported. Thank you for your feedback.", () => { return; });
    }

    public void UpdateVoiceIcon()
    {
        // With no voice manager the player counts as muted.
        bool muted = (VivoxVoiceManager.Instance != null) ? VivoxVoiceManager.Instance.IsBlocked(mPlayer) : true;

        switch (mPlayer.playerDescription.audioState)
        {
            case AudioStateType.PULLFOCUS:
            case AudioStateType.PULLCARE:
                BluetoothManager.IxvoVoBluetoothDevice bluetoothDevice = null;

                if (BluetoothManager.Instance != null)
                {
                    //Note: this process takes time. DON'T update this for every frame.  It's really only useful to update on a participant leaving/joining!
                    bluetoothDevice = BluetoothManager.Instance.getBluetoothDevice(mPlayer.playerDescription.uniqueId);
                }

                // For PULLFOCUS and PULLCARE an automute from the Bluetooth device takes priority
                // over the block state. Example: autoMuteState true, hasBeenMuted true, not
                // blocked gives the automuted sprite.
                if (bluetoothDevice != null && bluetoothDevice.autoMuteState == true && bluetoothDevice.hasBeenMuted == true)
                {
                    MuteImage.sprite = AutomutedSprite;
                }
                else if (muted)
                {
                    MuteImage.sprite = MutedSprite;
                }
                else
                {
                    MuteImage.sprite = UnmutedSprite;
                }

                break;
            case AudioStateType.VOICEOFGOD:
                MuteImage.sprite = VoiceOfGodSprite;
                break;
            // Any other audio state leaves the current sprite in place and only logs.
            default:
                Debug.Log("Unknown Audio State in ParticipantButton.UpdateVoiceIcon. Please add a case for audio state " + mPlayer.playerDescription.audioState);
                break;
        }
    }
}

/*
 * Keeps one participant button per player in a content panel, in sync with the multiplayer
 * manager's player snapshots. The PlayerUpdated handler only swaps in the newest snapshot under a
 * lock. Update, each frame, takes that snapshot, creates buttons for new ids, forwards updates to
 * existing buttons and destroys buttons whose ids are gone. The class also folds the buttons' mute
 * states into one global icon, mutes or unmutes all of them from one click, and opens or closes
 * through the desktop or HMD side bar when present.
 */
using System;
using System.Collections.Generic;
using IxvoVo;
using IxvoVo.Multiplayer;
using ZENBEVIO.UI;
using UnityEngine;
using UnityEngine.UI;
using Multiplayer = IxvoVo.Multiplayer;

public class ParticipantsUIActions : MonoBehaviour {

    /// <summary>
    /// Keyed by player id. Update adds and removes entries; the mute methods and updateParticipant
    /// walk the values.
    /// </summary>
    private Dictionary<long, ParticipantButton> participantsButtons = new Dictionary<long, ParticipantButton>();
    
    public Image MuteImage;
    public Sprite MutedSprite;
    public Sprite UnmutedSprite;
    public Sprite MixedSprite;
    public GameObject ButtonPrefab;
    public GameObject ContentPanel;
    private MultiplayerManager multiplayerManager;
    /// <summary>
    /// Newest unprocessed snapshot, or null once Update has consumed it. Written by the event
    /// handler and taken by Update, both under playersUpdateLock.
    /// </summary>
    private Dictionary<long, Multiplayer.Player> playersSnapshotToProcess = null;
    private System.Object playersUpdateLock = new System.Object();

    private enum GlobalMuteState
    {
        Unmuted,
        Muted,
        Mixed
    };
    /// <summary>
    /// Starts as Unmuted until OnParticipantAudioStateChanged or MuteAllClicked sets it.
    /// </summary>
    private GlobalMuteState currentState;

    void Start() {
        // Expects an object named "Managers" with a MultiplayerManager among its children.
        multiplayerManager = GameObject.Find("Managers").GetComponentInChildren<MultiplayerManager>();
        // The current snapshot is queued directly, before subscribing, so the first Update builds
        // buttons even if no event ever fires.
        MultiplayerManager_PlayerUpdated(multiplayerManager.GetPlayersSnapshot());
        multiplayerManager.PlayerUpdated += MultiplayerManager_PlayerUpdated;
    }

    void MultiplayerManager_PlayerUpdated(Dictionary<long, Multiplayer.Player> playersSnapshot)
    {
        lock(playersUpdateLock)
        {
            // Overwrites any snapshot not yet processed. Update treats each snapshot as the full
            // player set, so skipping older ones loses nothing.
            this.playersSnapshotToProcess = playersSnapshot;
        }
    }

    public void Show()
    {
        // For some reason this needs to be called FIRST. But ONLY for desktop. Otherwise it breaks VIDEO PORTAL.
        if(DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
        {
            DesktopUI.Instance.SideBarUI.OpenContainerPanel();
        }

        if(HMDUIManager.Instance != null)
        {
            HMDUIManager.Instance.SideBarUI.OpenContainerPanel();
        }

        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        // The desktop side bar on NORMAL_3D clients takes priority, then the HMD side bar. With
        // neither, the panel is simply deactivated.
        if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
        {
            DesktopUI.Instance.SideBarUI.CloseContainerPanel(true, this.gameObject);
        }
        else if(HMDUIManager.Instance != null)
        {
            HMDUIManager.Instance.SideBarUI.CloseContainerPanel(true, this.gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }

        // After closing, when an ICEscapes origin exists, each listed player's head position is
        // logged in that origin's local space. Players the manager no longer finds are skipped.
        if(ICEscapesManager.Instance != null)
        {
            GameObject icescapesObject = ICEscapesManager.Instance.getIceScapesOriginObject();
            if(icescapesObject != null)
            {
                foreach(var participantButton in participantsButtons.Values)
                {
                    var player = MultiplayerManager.Instance.GetPlayer(participantButton.getPlayerId());
                    if (player != null)
                    {
                        Vector3 locationIcescapesSpace = icescapesObject.transform.InverseTransformPoint(player.head.transform.position);
                        Debug.Log($"Player {player.playerDescription.identifier} position is {locationIcescapesSpace}");
                    }
                }
            }
        }
    }

    public void updateParticipant(long id)
    {
        // Nothing happens without a voice manager. Otherwise only the first button whose id
        // matches is refreshed.
        if(VivoxVoiceManager.Instance == null) return;
        if (participantsButtons == null) return;

        foreach(var participantButton in participantsButtons.Values)
        {
            if(participantButton.getPlayerId() == id)
            {
                participantButton.UpdateVoiceIcon();
                participantButton.UpdateColor();
                break;
            }
        }
    }

    public void OnParticipantAudioStateChanged()
    {
        int numParticipants = 0;
        int numMuted = 0;

        foreach (var participant in participantsButtons.Values)
        {
            numParticipants++;
            if (participant.IsMuted()) numMuted += 1;
        }

        // With 3 buttons and 1 muted the state is Mixed; with 0 muted it is Unmuted; with all 3
        // muted it is Muted. With no buttons, numMuted is 0, so the state is Unmuted.
        if(numMuted == 0)
        {
            MuteImage.sprite = UnmutedSprite;
            currentState = GlobalMuteState.Unmuted;
        }
        else if(numMuted == numParticipants)
        {
            MuteImage.sprite = MutedSprite;
            currentState = GlobalMuteState.Muted;
        }
        else
        {
            MuteImage.sprite = MixedSprite;
            currentState = GlobalMuteState.Mixed;
        }
    }

    public void MuteAllClicked()
    {
        // Resolve state change
        switch (currentState)
        {
            // Mixed falls through to Unmuted, so a click in either state mutes everyone.
            case GlobalMuteState.Unmuted:
            case GlobalMuteState.Mixed:
                if (VivoxVoiceManager.Instance != null)
                {
                    foreach (var participant in participantsButtons.Values)
                    {
                        participant.Mute();
                    }
                }
                // The icon and state change even when no voice manager exists and nothing was
                // muted.
                MuteImage.sprite = MutedSprite;
                currentState = GlobalMuteState.Muted;
                break;

            case GlobalMuteState.Muted:
                if (VivoxVoiceManager.Instance != null)
                {
                    foreach (var participant in participantsButtons.Values)
                    {
                        participant.Unmute();
                    }
                }
                MuteImage.sprite = UnmutedSprite;
                currentState = GlobalMuteState.Unmuted;
                break;

            default:
                Debug.LogError($"Unknown state in {nameof(ParticipantsUIActions)}.{nameof(MuteAllClicked)}. Please add a case for the new state.");
                break;
        }
        Debug.Log($"{nameof(MuteAllClicked)} successfully completed");
    }

    public void Update()
    {
        // This check outside the lock is only a fast path; the snapshot is taken and cleared
        // inside the lock.
        if (this.playersSnapshotToProcess != null)
        {
            Dictionary<long, Player> playersSnapshot;

            lock (playersUpdateLock)
            {
                playersSnapshot = this.playersSnapshotToProcess;
                this.playersSnapshotToProcess = null;
            }

            List<long> participantsToDestroy = new List<long>();
            // Removals are collected first because the dictionary cannot change while its keys are
            // enumerated.
            foreach (long id in participantsButtons.Keys)
            {
                if (!playersSnapshot.ContainsKey(id))
                {
                    participantsToDestroy.Add(id);
                }
            }

            foreach (var playerEntry in playersSnapshot)
            {
                Player player = playerEntry.Value;
                if (participantsButtons.ContainsKey(playerEntry.Key))
                {
                    participantsButtons[playerEntry.Key].PlayerUpdated(player);
                }
                else
                {
                    GameObject buttonObj = Instantiate(ButtonPrefab, ContentPanel.transform);
                    ParticipantButton button = buttonObj.GetComponent<ParticipantButton>();
                    button.Initialize(player, this);
                    // Fixed when the button is created, so only the local player's button opens
                    // the user profile.
                    bool isSelfButton = playerEntry.Key == multiplayerManager.getUniqueSelfId();
                    button.Callback = () =>
                    {
                        if (isSelfButton)
                        {
                            ApplicationUIState.setUIState(UIState.UserProfile);
                        }
                    };
                    // HMD clients get touch handling added to the new button's components.
                    if (ClientChooser.isHMD(false))
                        HMDUIManager.addTouchableToAllComponents(buttonObj.transform);

                    participantsButtons.Add(playerEntry.Key, button);
                }
            }

            foreach (long id in participantsToDestroy)
            {
                // Unity defers Destroy to the end of the frame, but the dictionary entry is
                // removed immediately.
                Destroy(participantsButtons[id].gameObject);
                participantsButtons.Remove(id);
            }
            participantsToDestroy.Clear();
        }
    }
}

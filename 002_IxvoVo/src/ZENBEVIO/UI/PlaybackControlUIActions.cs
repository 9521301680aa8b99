/*
 * Runs an on-screen playback bar: it fades the bar in and out, draws animation progress and turns
 * button clicks into scheduled playback tasks. Start gathers every Graphic and makes the bar fully
 * transparent. Show and Hide only record a fade, which Update advances each frame, and after a
 * fade to zero the bar is deactivated through DesktopUI. Play, pause and stop clicks also report
 * the change through PlaybackChangedCommandInvoker, and the audio button toggles background-music
 * muting.
 */
using IxvoVo;
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ZENBEVIO.UI {
    public class PlaybackControlUIActions : MonoBehaviour {

        public GameObject Background;
        public GameObject PlayButton;
        public GameObject PauseButton;
        public GameObject SkipBackButton;
        public GameObject SkipForwardButton;
        public GameObject StopButton;
        public GameObject AudioButton;

        public RectTransform TrackingBar;
        public RectTransform TrackingBarBackground;

        public Text DebugText;
        private TogglableGraphic AudioButtonToggler;

        /// <summary>
        /// Every Graphic whose alpha the fade drives, filled once in Start.
        /// </summary>
        private List<Graphic> allGraphics;

        private bool animatingOpacity;
        private float currentOpacity;
        private float startingOpacity;
        private float goalOpacity;
        private float startTime;
        private float opacityChangeDuration;

        public void Start() {
            AudioButtonToggler = AudioButton.GetComponent<TogglableGraphic>();

            allGraphics = new List<Graphic>();
            allGraphics.Add(Background.GetComponent<Graphic>());
            allGraphics.Add(PlayButton.GetComponent<Graphic>());
            allGraphics.Add(PauseButton.GetComponent<Graphic>());
            allGraphics.Add(SkipBackButton.GetComponent<Graphic>());
            allGraphics.Add(SkipForwardButton.GetComponent<Graphic>());
            allGraphics.Add(StopButton.GetComponent<Graphic>());
            allGraphics.Add(AudioButton.GetComponent<Graphic>());
            allGraphics.Add(TrackingBar.GetComponent<Graphic>());
            allGraphics.Add(TrackingBarBackground.GetComponent<Graphic>());

            // The bar starts invisible; Show must be called to fade it in.
            SetOpacity(0);

            PauseButton.SetActive(false);
            DebugText.gameObject.SetActive(false);
        }
        
        public void Show() {
            animatingOpacity = true;
            // Fading from the current opacity lets a reversal mid-fade continue smoothly: Hide at
            // 0.6 fades from 0.6 to 0 over 0.833 seconds.
            startingOpacity = currentOpacity;
            goalOpacity = 1;
            startTime = Time.realtimeSinceStartup;
            opacityChangeDuration = 0.333f;

            // Syncs the audio button: focused means music is playing, unfocused means it is muted.
            if (SoundManager.Instance != null && AudioButtonToggler != null) {
                if (SoundManager.Instance.IsBackgroundMusicMuted()) {
                    AudioButtonToggler.UnFocus();
                }
                else {
                    AudioButtonToggler.Focus();
                }
            }
        }

        public void Hide() {
            animatingOpacity = true;
            startingOpacity = currentOpacity;
            goalOpacity = 0;
            startTime = Time.realtimeSinceStartup;
            opacityChangeDuration = 0.833f;
        }

        public void Update() {
            if (animatingOpacity) {
                // Uses realtimeSinceStartup, so fades keep running when the time scale is zero.
                // Example: a fade from 0 to 1 over 0.333 s gives 0.5 after 0.1665 s.
                float duration = Time.realtimeSinceStartup - startTime;
                float percentComplete = duration / opacityChangeDuration;

                if (percentComplete >= 1) {
                    currentOpacity = goalOpacity;
                    animatingOpacity = false;

                    // After a fade to zero, the playback bar's GameObject is deactivated.
                    if (goalOpacity == 0 && DesktopUI.Instance != null) {
                        DesktopUI.Instance.PlaybackControlsUI.gameObject.SetActive(false);
                    }
                }
                else {
                    currentOpacity = Mathf.Lerp(startingOpacity, goalOpacity, percentComplete);
                }

                SetOpacity(currentOpacity);
            }

            // The bar width is progress times the background width, for example 3 of 12 seconds on
            // a 400-wide background gives 100. While paused the bar keeps its last width, and with
            // no animation it is empty.
            if(AldeVan.Animation.currentAnimation == null) {
                TrackingBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
            }
            else if(!AldeVan.CameraControl.isPaused()) {
                float currentLength = AldeVan.Animation.CurrentAnimationLength;
                float currentPosition = AldeVan.Animation.GetCurrentAnimationTime() / currentLength;
                TrackingBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, currentPosition * TrackingBarBackground.rect.width);
            }
        }

        public void PreviousButtonClicked() {
            // Skip commands schedule a task but send no playback-changed notice.
            SceneManager.ScheduleTask(new PlaybackControlCommandTask(AldeVan.Animation.SKIP_BACK_TYPE, null, null, PlayOptions.DEFAULT));
        }

        public void PlayButtonClicked() {
            // Play uses the camera control's play options, while the other buttons use
            // PlayOptions.DEFAULT.
            SceneManager.ScheduleTask(new PlaybackControlCommandTask(AldeVan.Animation.PLAY_TYPE, null, null, AldeVan.CameraControl.icePlayOptions));
            // The notice goes out right after scheduling and names the animation current at click
            // time; true means playing.
            PlaybackChangedCommandInvoker invoker = (PlaybackChangedCommandInvoker)ConnectionManager.Instance.getCommand(typeof(PlaybackChangedCommandInvoker));
            if (AldeVan.Animation.currentAnimation != null) {
                invoker.playbackChanged(AldeVan.Animation.currentAnimation.getName(), true);
            }
        }

        public void PauseButtonClicked() {
            SceneManager.ScheduleTask(new PlaybackControlCommandTask(AldeVan.Animation.PAUSE_TYPE, null, null, PlayOptions.DEFAULT));
            PlaybackChangedCommandInvoker invoker = (PlaybackChangedCommandInvoker)ConnectionManager.Instance.getCommand(typeof(PlaybackChangedCommandInvoker));
            if (AldeVan.Animation.currentAnimation != null)
            {
                invoker.playbackChanged(AldeVan.Animation.currentAnimation.getName(), false);
            }
        }

        public void NextButtonClicked() {
            SceneManager.ScheduleTask(new PlaybackControlCommandTask(AldeVan.Animation.SKIP_FORWARD_TYPE, null, null, PlayOptions.DEFAULT));
        }

        public void StopButtonClicked() {
            SceneManager.ScheduleTask(new PlaybackControlCommandTask(AldeVan.Animation.STOP_TYPE, null, null, PlayOptions.DEFAULT));
            PlaybackChangedCommandInvoker invoker = (PlaybackChangedCommandInvoker)ConnectionManager.Instance.getCommand(typeof(PlaybackChangedCommandInvoker));
            if (AldeVan.Animation.currentAnimation != null)
            {
                invoker.playbackChanged(AldeVan.Animation.currentAnimation.getName(), false);
            }
        }

        public void AudioButtonClicked() {
            if (SoundManager.Instance != null)
            {
                // Toggles muting and keeps the button focus in step, so the button is focused
                // while music plays.
                if (SoundManager.Instance.IsBackgroundMusicMuted())
                {
                    SoundManager.Instance.UnmuteBackgroundMusic();
                    AudioButtonToggler.Focus();
                }
                else
                {
                    SoundManager.Instance.MuteBackgroundMusic();
                    AudioButtonToggler.UnFocus();
                }
            }
        }

        /// <summary>
        /// Only one of Play and Pause is visible at a time; the paused and stopped states look the
        /// same.
        /// </summary>
        public void SetPlayingState() {
            PauseButton.SetActive(true);
            PlayButton.SetActive(false);
        }

        public void SetPausedState() {
            PauseButton.SetActive(false);
            PlayButton.SetActive(true);
        }

        public void SetStoppedState() {
            PauseButton.SetActive(false);
            PlayButton.SetActive(true);
        }

        /// <summary>
        /// Each graphic's color becomes white with alpha currentOpacity, replacing any other tint
        /// on it.
        /// </summary>
        private void SetOpacity(float opacity) {
            for (int i = 0; i < allGraphics.Count; i++) {
                allGraphics[i].color = new Color(1, 1, 1, currentOpacity);
            }
        }
    }
}

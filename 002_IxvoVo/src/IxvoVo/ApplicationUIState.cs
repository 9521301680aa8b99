/*
 * Acts as a single static switchboard for the application's UI state across desktop, head-mounted
 * and mobile front ends. setUIState is the one path that changes currentState. It filters and may
 * redirect the request, hides the main desktop or HMD elements through the reset methods, and
 * records the new state and time. It then notifies registered listeners, lets the big switch turn
 * on only what the new state needs, and finally rewires cursor and touch handling. Most of the
 * remaining static helpers fan one call (dialogs, title text, participant info) out to whichever
 * UI singletons exist, so callers need not know the client type.
 */
using ZENBEVIO.UI;
using IxvoVo.Multiplayer;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TitleBarUIActions;

namespace IxvoVo
{
    /// <summary>
    /// Every state-related member is static, so the state is shared by the whole process no matter
    /// how many instances of this component exist.
    /// </summary>
    public class ApplicationUIState : MonoBehaviour
    {
        /// <summary>
        /// Starts at Initial and is written only by setUIState. Once it is IntendToQuit, every
        /// later setUIState call returns early, so that state is never left through this class.
        /// </summary>
        private static UIState currentState = UIState.Initial;
        /// <summary>
        /// Time.time of the last accepted state change. It stays 0 until the first change and is
        /// readable from other classes in the assembly.
        /// </summary>
        internal static float timeAtStateChange = 0;

        private static bool uiLockMovement = false;

        /// <summary>
        /// Listeners are called in registration order. List.Add accepts duplicates, so a listener
        /// registered twice fires twice per change.
        /// </summary>
        private static List<ApplicationUIStateChangeListener> uiStateChangeListeners = new List<ApplicationUIStateChangeListener>();
        public interface ApplicationUIStateChangeListener
        {
            /// <summary>
            /// Receives the state actually applied, which may differ from the one passed to
            /// setUIState after the tutorial redirect.
            /// </summary>
            void uiStateChanged(UIState oldState, UIState newState);
        }
        public static void registerUIStateChangeListener(ApplicationUIStateChangeListener listener)
        {
            uiStateChangeListeners.Add(listener);
        }
        /// <summary>
        /// Remove drops one occurrence per call. Registering or unregistering from inside
        /// uiStateChanged changes the list during the notify loop in setUIState, and List
        /// enumeration then throws InvalidOperationException.
        /// </summary>
        public static void unregisterUIStateChangeListener(ApplicationUIStateChangeListener listener)
        {
            uiStateChangeListeners.Remove(listener);
        }



        /**
         * Centralized place to handle UI state changes.   All changes to current ui state should pass through here so the changes can be handled uniformly per client type.
         */
        public static void setUIState(UIState newState)
        {
            // A request for the state already current does nothing at all, not even a refresh, so
            // re-showing a state's UI cannot be done by calling this again with the same value.
            if (currentState != newState)
            {
                // Desktop handling needs both a DesktopUI instance and the NORMAL_3D client type.
                // Otherwise the HMD branches below apply whenever an HMDUIManager exists.
                bool isDesktop = DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D;
                if (isDesktop)
                {
                    // Don't see why we cannot have a UI change trigger the camera lock. Previously did not permit this and so had to modify
                    // the initial menu item (top center button) and certain other buttons
                    // to change mouse lock and then do the ui state change. Doing it here simplifies everything since any state
                    // change from an outside click touch will do the right thing.
                    UserInteractionManager.Instance.StartCoroutine(UserInteractionManager.Instance.handleCameraLockForStateOutsideClickEvent(currentState, newState));
                }

                // IntendToQuit acts as a terminal state: the request is logged and dropped without
                // touching currentState, listeners or the reset and show logic.
                if (currentState == UIState.IntendToQuit)
                {
                    Debug.Log("Intending to Quit, so ignoring state change: " + newState);
                    return;
                }

                // Given the outgoing and incoming state before anything is reset. Skipped in
                // direct-connect mode.
                if (HMDUIManager.Instance != null && !Settings.connectDirectlyToICE)
                {
                    HMDUIManager.Instance.updateActiveObjectsInView(currentState, newState);
                }

                // only go to discovery if state is currently Initial or ClientChoice (i.e., initial app loading or originating from client choice state)
                if ((currentState == UIState.Initial || currentState == UIState.ClientChoice) // client state transition constraints
                        && newState == UIState.Discovery
                        && newState != UIState.IntendToQuit
                        && !Settings.connectDirectlyToICE
                    )
                {
                    // Example: from Initial on the desktop client with marketing not completed, a
                    // Discovery request blanks the avatar name and becomes
                    // TutorialBeforeDiscovery. The listeners and the switch then see the tutorial
                    // state, not Discovery. From any other current state, such as
                    // EnterExperienceCode, Discovery is applied unchanged and the name is kept.
                    updateParticipantName("");

                    if (isDesktop)
                    {
                        if (!DesktopUI.Instance.MarketingUI.HasCompletedMarketing())
                        {
                            newState = UIState.TutorialBeforeDiscovery;
                        }
                    }
                    else
                    {
                        // When no HMDUIManager exists on a non-desktop client, the request stays
                        // Discovery.
                        if (HMDUIManager.Instance != null && !HMDUIManager.Instance.MarketingUI.HasCompletedMarketing())
                        {
                            newState = UIState.TutorialBeforeDiscovery;
                        }
                    }
                }

                // No state other than Running currently makes sense for running within ZENBEVIO (mock discovery, then connect).
                // ICEvr too can get to the Running state only (mock discovery, then connect).
                // This error helps catch problems in any changes to the majority of the ui state code.
                if (Settings.connectDirectlyToICE)
                {
                    // Thrown before currentState changes, so the old state remains current and no
                    // listener runs.
                    if (newState != UIState.Running)
                    {
                        throw new Exception("Cannot change to this UI state for ZENBEVIO or ICEvr: " + newState);
                    }
                }

                Debug.Log("Changing UI State from " + currentState + " to " + newState);

                // The resets run while currentState still holds the outgoing state.
                // resetHMDUIGameObjects relies on that to detect leaving Running.
                if (isDesktop)
                {
                    resetDesktopUIGameObjects(newState);
                }

                // Checked independently of isDesktop, so a scene holding both a DesktopUI and an
                // HMDUIManager gets both resets.
                if (HMDUIManager.Instance != null)
                {
                    resetHMDUIGameObjects(newState);
                }

                // The old state is kept only for the listeners. The time stamp is taken after the
                // resets, when the new state becomes current.
                UIState oldState = currentState;
                currentState = newState;
                timeAtStateChange = Time.time;

                // inform any UI state listeners of the change
                foreach (ApplicationUIStateChangeListener listener in uiStateChangeListeners)
                {
                    // Listeners run after the old elements are hidden but before the switch shows
                    // the new ones, so getState already returns the new state while its UI is
                    // still off.
                    listener.uiStateChanged(oldState, newState);
                }

                // this function is the only one that can actually turn on/off the proper game objects
                setupUIAfterStateChanged();

                // Each case only turns elements on, relying on the resets above to have switched
                // the rest off. States without a case, such as Initial and IntendToQuit, are left
                // with just the reset defaults.
                switch (newState)
                {
                    case UIState.ClientChoice:
                        // The ClientChoice panel exists only on the desktop UI. Other clients get
                        // only the watermark call, which is itself desktop-only.
                        showWatermark(isDesktop);
                        if (isDesktop)
                        {
                            DesktopUI.Instance.ClientChoicePanel.SetActive(true);
                        }
                        break;

                    case UIState.Discovery:
                    case UIState.DiscoveryWithMenu:
                        showWatermark(isDesktop);

                        // Only plain Discovery restarts server and broker discovery and clears
                        // reconnectClicked. DiscoveryWithMenu leaves discovery alone and instead
                        // opens the side menu without tools.
                        if (newState == UIState.Discovery)
                        {
                            if (isDesktop)
                            {
                                DesktopUI.Instance.SideBarUI.resetMenuPosition();
                            }
                            else
                            {
                                if (HMDUIManager.Instance != null)
                                {
                                    HMDUIManager.Instance.SideBarUI.resetMenuPosition();
                                }
                            }
                            ConnectionManager.Instance.DoServerDiscovery();
                            ConnectionManager.Instance.DoBrokerDiscovery();
                            UserInteractionManager.Instance.reconnectClicked = false;
                        }
                        if (newState == UIState.DiscoveryWithMenu)
                        {
                            showOpenMenuAndCloseButton(isDesktop, false);
                        }

                        // If a mobile UI exists it takes priority: only its profile panel is
                        // hidden, and neither the desktop nor the HMD discovery elements are
                        // shown.
                        if (MobileUIRootActions.Instance != null)
                        {
                            MobileUIRootActions.Instance.UserProfileUI.Hide();
                        }
                        else if (isDesktop)
                        {
                            DesktopUI.Instance.SideBarUI.Show();
                            DesktopUI.Instance.IxvoVoTitleBar.Show();
                            DesktopUI.Instance.DiscoveryUI.Show();
                        }
                        else
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.SideBarUI.Show();
                                HMDUIManager.Instance.setSimpleCursorActive(true);
                                HMDUIManager.Instance.TitleBar.Show();
                                HMDUIManager.Instance.DiscoveryUI.Show();
                                // The skip button text is set every time the HMD discovery screen
                                // is shown.
                                HMDUIManager.Instance.DiscoveryUI.ChangeSkipText("Enter Experience Code");
                                if (HMDUIManager.Instance.vrCameraUI != null)
                                {
                                    HMDUIManager.Instance.vrCameraUI.SetActive(true);
                                }
                            }
                        }

                        break;

                    case UIState.EnterExperienceCode:
                        showWatermark(isDesktop);

                        // On HMD, resetHMDUIGameObjects leaves the code UI untouched for this
                        // state, and it is shown again here together with the background and title
                        // bar.
                        if (isDesktop)
                        {
                            DesktopUI.Instance.IxvoVoTitleBar.Show();
                            DesktopUI.Instance.EnterExperienceCodeUI.Show();
                        }
                        else if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.setSimpleCursorActive(true);
                            HMDUIManager.Instance.BackgroundRoot.SetActive(true);
                            HMDUIManager.Instance.TitleBar.Show();
                            HMDUIManager.Instance.EnterCodeUI.GetComponent<ExperienceCodeUIActions>().Show();
                            if (HMDUIManager.Instance.vrCameraUI != null)
                            {
                                HMDUIManager.Instance.vrCameraUI.SetActive(true);
                            }
                        }
                        break;

                    case UIState.AutoConnectToIPInProperties:    // Used by ICEvr and HOLOLENS
                        // The cursor is turned off first. A null or empty default address does not
                        // connect; the static obtainIPAddressFromUser flag is set instead, and
                        // nothing is shown here.
                        if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.setSimpleCursorActive(false);
                            string ipAddress = HMDUIManager.Instance.getDefaultIPAddress();
                            if (ipAddress != null && ipAddress.Length > 0) // allow for null or empty strings
                            {
                                HMDUIManager.Instance.saveAndConnectToIPAddress(ipAddress);
                            }
                            else
                            {
                                HMDUIManager.obtainIPAddressFromUser = true;
                            }
                        }
                        break;

                    case UIState.UseIPInProperties:    // Used by ICEvr and HOLOLENS
                        // Only sets the ClientChooser flag; no element is shown beyond the reset
                        // defaults.
                        ClientChooser.multicastNotWorkingTrySomethingElse = true;
                        break;

                    case UIState.UserProfile:
                        showWatermark(isDesktop);
                        if (isDesktop)
                        { 
                            DesktopUI.Instance.SideBarUI.Show();
                            DesktopUI.Instance.CenterPanel.SetActive(true);
                            DesktopUI.Instance.ProfileUI.Show();
                            DesktopUI.Instance.ToolsMenuUI.showIfNotShown();
                        }
                        else
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.CenterPanel.SetActive(true);
                                HMDUIManager.Instance.ProfileUI.Show();
                            }
                        }
                        break;

                    case UIState.PlayVideo:
                        showWatermark(isDesktop);
                        // PlayVideo and HelpVideoChoices have no desktop elements, so the desktop
                        // gets only the watermark.
                        if (!isDesktop)
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.CenterPanel.SetActive(true);
                                HMDUIManager.Instance.PlayVideoCanvasUI.Show();
                            }
                        }
                        break;
                    case UIState.HelpVideoChoices:
                        showWatermark(isDesktop);
                        if (!isDesktop)
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.SideBarUI.Show();
                                HMDUIManager.Instance.HelpVideosUI.Show();
                            }
                        }
                        break;

                    case UIState.StagesAndViewpoints:
                        showWatermark(isDesktop);
                        if (isDesktop)
                        {
                            DesktopUI.Instance.SideBarUI.Show();
                            DesktopUI.Instance.StagesAndViewpointsUI.Show();
                            DesktopUI.Instance.ToolsMenuUI.showIfNotShown();
                        }
                        else
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.SideBarUI.Show();
                                HMDUIManager.Instance.StagesUIRoot.Show();
                            }
                        }
                        break;

                    case UIState.Participants:
                        showWatermark(isDesktop);
                        if (isDesktop)
                        {
                            DesktopUI.Instance.SideBarUI.Show();
                            DesktopUI.Instance.ParticipantsUI.Show();
                            DesktopUI.Instance.ToolsMenuUI.showIfNotShown();
                        }
                        else
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.SideBarUI.Show();
                                HMDUIManager.Instance.ParticipantsUI.Show();
                            }
                        }
                        break;

                    // Both tutorial states share the same screen. TutorialBeforeDiscovery is the
                    // one reached through the redirect from Discovery.
                    case UIState.TutorialBeforeDiscovery:
                    case UIState.Tutorial:
                        showWatermark(isDesktop);
                        if (isDesktop)
                        {
                            DesktopUI.Instance.CenterPanel.SetActive(true);
                            DesktopUI.Instance.MarketingUI.Show();
                        }
                        else
                        {
                            if (HMDUIManager.Instance != null)
                            {
                                HMDUIManager.Instance.CenterPanel.SetActive(true);
                                HMDUIManager.Instance.MarketingUI.Show();
                            }
                        }
                        break;

                    case UIState.RunningWithMenu:
                        showWatermark(isDesktop);

                        if (isDesktop)
                        {
                            DesktopUI.Instance.SideBarUI.Show();
                        }
                        else if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.SideBarUI.Show();
                        }
                        // Passing true also shows the desktop tools menu, unlike the
                        // DiscoveryWithMenu call, which passes false.
                        showOpenMenuAndCloseButton(isDesktop, true);
                        break;

                    // Both calibration menu states enable the background, menu and cursor, then
                    // refresh the same four button groups so they match the new state.
                    case UIState.SimpleCalibration:
                    case UIState.AnchorCalibration:
                        if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.BackgroundRoot.SetActive(true);
                            HMDUIManager.Instance.MenuRoot.SetActive(true);
                            HMDUIManager.Instance.setSimpleCursorActive(true);
                            if (HMDUIManager.Instance.vrCameraUI != null)
                            {
                                HMDUIManager.Instance.vrCameraUI.SetActive(true);
                            }

                            HMDUIManager.Instance.updateMenuButtons();
                            HMDUIManager.Instance.updateDeleteAnchorsButtons();
                            HMDUIManager.Instance.updateStagesAndViewpointsButton();
                            HMDUIManager.Instance.updateCloseButton();
                        }
                        break;

                    case UIState.CalibratingSimpleOnly:
                        if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.setSimpleCursorActive(true);
                            // Calibration always restarts at Step1. The HandControllerInput flag
                            // is set last, after the calibration UI and menu position are in
                            // place.
                            HMDUIManager.Instance.SimpleCalibrationUI.Show(SimpleCalibrationUI.SimpleCalibrationStep.Step1);

                            HMDUIManager.Instance.GetComponent<BillboardMenu>().resetMenuLocationImmediate();

                            HandControllerInput.startControllerCalibrationProcess = true;
                        }
                        break;

                    case UIState.CalibratingWithAnchors:
                        if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.setSimpleCursorActive(true);
                            HMDUIManager.Instance.BackgroundRoot.SetActive(true);
                            HMDUIManager.Instance.ButtonGrid.gameObject.SetActive(true);
                            HMDUIManager.Instance.CalibrationRoot.SetActive(true);
                            // Only the anchor flow sets this prompt text and also refreshes the
                            // anchor buttons.
                            HMDUIManager.Instance.GetCalibrationTextObject().GetComponent<Text>().text = "Choose a Marker";
                            HMDUIManager.Instance.updateMenuButtons();
                            HMDUIManager.Instance.updateDeleteAnchorsButtons();
                            HMDUIManager.Instance.updateStagesAndViewpointsButton();
                            HMDUIManager.Instance.updateCloseButton();
                            HMDUIManager.Instance.updateAnchorsButtons();
                        }
                        break;

                    case UIState.CalibratingWithTutorial:
                        if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.setSimpleCursorActive(true);
                            HMDUIManager.Instance.BackgroundRoot.SetActive(true);
                            HMDUIManager.Instance.CalibrationRoot.SetActive(true);
                            HMDUIManager.Instance.TutorialImage.gameObject.SetActive(true);
                            HMDUIManager.Instance.updateMenuButtons();
                            HMDUIManager.Instance.updateDeleteAnchorsButtons();
                            HMDUIManager.Instance.updateStagesAndViewpointsButton();
                            HMDUIManager.Instance.updateCloseButton();
                        }
                        break;

                    // HMD only. The UI root is enabled explicitly here, and the file list is
                    // refilled on every entry to ChoosingFile.
                    case UIState.ChoosingFile:
                        if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.UIRoot.SetActive(true);
                            HMDUIManager.Instance.BackgroundRoot.SetActive(true);
                            HMDUIManager.Instance.setSimpleCursorActive(true);
                            HMDUIManager.Instance.FilesUIRoot.SetActive(true);
                            if (HMDUIManager.Instance.vrCameraUI != null)
                            {
                                HMDUIManager.Instance.vrCameraUI.SetActive(true);
                            }
                            HMDUIManager.Instance.updateCloseButton();
                            FileWithinFileUIActions.Instance.fillFileList();
                        }
                        break;

                    case UIState.Running:
                    case UIState.RunningBeforeCalibrating:
                        // The loading indicator is shown for both running states on every client
                        // type, without a null check on SceneManager.Instance.
                        SceneManager.Instance.ShowLoadingIndicator();

                        showWatermark(isDesktop);

                        if (isDesktop)
                        {
                            DesktopUI.Instance.SideBarUI.Show();
                            DesktopUI.Instance.SideBarUI.resetMenuPosition();
                            DesktopUI.Instance.ToolsMenuUI.showIfNotShown();
                        }
                        else if (HMDUIManager.Instance != null)
                        {
                            HMDUIManager.Instance.SideBarUI.resetMenuPosition();
                            // After the reset the cursor stays off unless
                            // showHololensCursorAfterCalibration is set.
                            if (Settings.showHololensCursorAfterCalibration) // let a setting choose
                            {
                                HMDUIManager.Instance.setSimpleCursorActive(true);
                            }

                            // resetHMDUIGameObjects turned the VR menu off. It is turned back on
                            // only when both OptiTrackManager and a self player exist.
                            if (OptiTrackManager.Instance != null)
                            {
                                Player p = MultiplayerManager.Instance.GetSelf();
                                if (p != null)
                                {
                                    OptiTrackManager.Instance.SetVRMenuVisibility(p, true);
                                }
                            }
                        }
                        break;
                }

                // Runs after every accepted change, once the new state's elements have been
                // switched on.
                if (HMDUIManager.Instance != null)
                {
                    // important so that laser touchpad works
                    HMDUIManager.addTouchableToAllComponents(HMDUIManager.Instance.transform);
                }

                // Skipped in direct-connect mode. Otherwise the cursor goes back to the system
                // default (null texture) before cursor-change handlers are reattached under
                // DesktopUI.
                if (DesktopUI.Instance != null && !Settings.connectDirectlyToICE)
                {
                    // set the cursor every time a new UI state is created
                    Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                    DesktopUI.addChangeCursorToAllComponents(DesktopUI.Instance.transform);
                }
            }
        }

        /// <summary>
        /// Desktop only: the panel is enabled when Settings.HubUrl equals one particular hub
        /// address. Otherwise it stays off, because resetDesktopUIGameObjects disables it on every
        /// desktop change.
        /// </summary>
        private static void showWatermark(bool isDesktop)
        {
            if (isDesktop)
            {
                if (Settings.HubUrl.Equals("http://server-beta.example"))
                {
                    DesktopUI.Instance.WatermarkPanel.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The window title depends on the hub. For example, the dev hub with file name "Demo"
        /// gives "IxvoVo Connect - Demo [DEV:" followed by Application.version and "]". An
        /// unknown hub gets no prefix.
        /// </summary>
        internal static void UpdateWindowTitle()
        {
            // In direct-connect mode a windowed client writes the title into its own text element,
            // while other clients set the OS window title through SettingsManager.
            if (Settings.connectDirectlyToICE)
            {
                if (ClientChooser.isWindowedClient())
                {
                    DesktopUI.Instance.WindowTitle.text = string.Format("3D - ICE Software - {0}", Settings.IceFileName);
                }
                else
                {
                    string windowTitle = string.Format("VR - ICE Software - {0}", Settings.IceFileName);
                    SettingsManager.Instance.updateTitleOfWindow(windowTitle);
                }
            }
            else
            {
                // Hub addresses are compared with exact, case-sensitive string equality, so any
                // difference such as a trailing slash gives no prefix.
                string prefix = "";
                if (Settings.HubUrl.Equals("http://server-dev.example"))
                {
                    prefix = "DEV:";
                }
                else if (Settings.HubUrl.Equals("http://server-lab.example"))
                {
                    prefix = "LAB:";
                }
                else if (Settings.HubUrl.Equals("http://server-beta.example"))
                {
                    prefix = "BETA:";
                }

                string windowTitle = string.Format("IxvoVo Connect - {0} [{1}{2}]", Settings.IceFileName, prefix, Application.version);
                SettingsManager.Instance.updateTitleOfWindow(windowTitle);
                // The side bar shows only the file name, without prefix or version. The HMD side
                // bar is used when the client is not windowed and isHMD(false) is true.
                if (ClientChooser.isWindowedClient())
                {
                    DesktopUI.Instance.SideBarUI.setTitleText(Settings.IceFileName);
                }
                else if (ClientChooser.isHMD(false))
                {
                    HMDUIManager.Instance.SideBarUI.setTitleText(Settings.IceFileName);
                }
            }
        }

        /// <summary>
        /// Puts the side bar menu button into its close state and opens the menu panel. HMD clients
        /// ignore showTools.
        /// </summary>
        private static void showOpenMenuAndCloseButton(bool isDesktop, bool showTools)
        {
            if (isDesktop)
            {
                DesktopUI.Instance.SideBarUI.updateMenuAndCloseButtonTo(SideBarUIActions.MenuButtonState.SaysClose);
                DesktopUI.Instance.SideBarUI.MenuPanel.SetActive(true);

                if (showTools)
                {
                    DesktopUI.Instance.ToolsMenuUI.showIfNotShown();
                }
            }
            else
            {
                if (HMDUIManager.Instance != null)
                {
                    HMDUIManager.Instance.SideBarUI.updateMenuAndCloseButtonTo(SideBarUIActions.MenuButtonState.SaysClose);
                    HMDUIManager.Instance.SideBarUI.MenuPanel.SetActive(true);
                }
            }
        }

        // Called from setUIState.  Shows and hides main UI elements for HMDUI clients (all but NORMAL_3D).
        private static void resetHMDUIGameObjects(UIState newState)
        {
            // Every listed HMD element is put back to a hidden default before the switch in
            // setUIState re-enables what the new state needs.
            HMDUIManager.Instance.SideBarUI.Hide();

            RectTransform uiRootRectTransform = HMDUIManager.Instance.UIRoot.GetComponent<RectTransform>();
            // For the HOLOLENS client type, the background, discovery panel and UI root are set to
            // a fixed width of 1000 along the horizontal axis on every state change.
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.HOLOLENS)
            {
                HMDUIManager.Instance.BackgroundRoot.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1000);
                HMDUIManager.Instance.DiscoveryUI.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1000);
                uiRootRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1000);
            }

            // set default overall visibility and sizes
            HMDUIManager.Instance.setSimpleCursorActive(false);
            HMDUIManager.Instance.CenterPanel.SetActive(false);
            HMDUIManager.Instance.BackgroundRoot.SetActive(false);
            HMDUIManager.Instance.MenuRoot.SetActive(false);
            HMDUIManager.Instance.CalibrationRoot.SetActive(false);
            HMDUIManager.Instance.StagesUIRoot.Hide();
            HMDUIManager.Instance.FilesUIRoot.SetActive(false);
            HMDUIManager.Instance.SimpleCalibrationUI.Hide();
            HMDUIManager.Instance.TutorialImage.gameObject.SetActive(false);
            HMDUIManager.Instance.ButtonGrid.gameObject.SetActive(false);
            HMDUIManager.Instance.DiscoveryUI.Hide();
            HMDUIManager.Instance.TitleBar.Hide();
            HMDUIManager.Instance.TitleBarMenuButton.gameObject.SetActive(false);
            HMDUIManager.Instance.PlayVideoCanvasUI.Hide();
            HMDUIManager.Instance.HelpVideosUI.Hide();

            // allow the state to further refine visibility and sizes
            HMDUIManager.Instance.SideBarUI.updateButtons(newState, ConnectionManager.Instance.State);

            // The code entry UI is left untouched when the target is EnterExperienceCode; every
            // other target hides it.
            if (newState != UIState.EnterExperienceCode)
            {
                HMDUIManager.Instance.EnterCodeUI.GetComponent<ExperienceCodeUIActions>().Hide();
            }

            // also if currently showing popup dialogs, then don't reset location
            if (currentState == UIState.Running
                && !HMDUIManager.Instance.popupIsVisible()
               )
            {
                // currentState still holds the outgoing state here, so this runs only on changes
                // away from Running.
                HMDUIManager.Instance.resetMenuLocation();
            }

            // Turned off here for the local player. The Running case turns it back on.
            Player p = MultiplayerManager.Instance.GetSelf();
            if (p != null && OptiTrackManager.Instance != null)
            {
                OptiTrackManager.Instance.SetVRMenuVisibility(p, false);
            }
            // Any open canvas keyboard is closed on every HMD state change.
            TalesFromTheRift.CanvasKeyboard.Close();

            // UIState will determine these
            HMDUIManager.Instance.resetVRCameraUI();
            HMDUIManager.Instance.findLaserBeamObjectIfNotFound();
        }

        // do any UI state admin here that is not in another function so that it is centralized
        private static void setupUIAfterStateChanged()
        {
            // Called after currentState is updated, so anything these methods read through
            // getState sees the new state.
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.setLaserVisibility();
                HMDUIManager.updateHandState();
            }
        }

        // Called from setUIState.  Shows and hides main UI elements for NORMAL_3D client.
        private static void resetDesktopUIGameObjects(UIState newState)
        {
            // hide all ui elements and let state determine what to show
            DesktopUI.Instance.SideBarUI.Hide();
            DesktopUI.Instance.DiscoveryUI.Hide();
            DesktopUI.Instance.ProfileUI.Hide();
            DesktopUI.Instance.IxvoVoTitleBar.Hide();
            DesktopUI.Instance.EnterExperienceCodeUI.Hide();
            DesktopUI.Instance.CenterPanel.SetActive(false);
            DesktopUI.Instance.ParticipantsUI.Hide();
            DesktopUI.Instance.StagesAndViewpointsUI.Hide();
            DesktopUI.Instance.MarketingUI.Hide();
            DesktopUI.Instance.ClientChoicePanel.SetActive(false);

            // After hiding, the side bar buttons are set for the target state and the current
            // connection state. Tools menu and watermark are turned off and may be re-enabled by
            // the switch.
            DesktopUI.Instance.SideBarUI.updateButtons(newState, ConnectionManager.Instance.State);
            DesktopUI.Instance.ToolsMenuUI.hideIfNotHidden();
            DesktopUI.Instance.WatermarkPanel.SetActive(false);

            // ensure modal state is always turned off when changing UI state
            DesktopUI.Instance.ModalPanel.SetActive(false);
        }

        /// <summary>
        /// Does nothing without a DesktopUI. A modal panel set here is cleared again by the next
        /// desktop state change.
        /// </summary>
        public static void SetModalState(bool modal)
        {
            if (DesktopUI.Instance != null)
            {
                DesktopUI.Instance.ModalPanel.SetActive(modal);
            }
        }

        /// <summary>
        /// The given object must have a parent, because the parent is deactivated, not the object
        /// itself. Without an HMDUIManager nothing happens.
        /// </summary>
        internal static void menuHidden(GameObject gameObject)
        {
            if (HMDUIManager.Instance != null)
            {
                gameObject.transform.parent.gameObject.SetActive(false); // Hide hmdMenu
                HMDUIManager.Instance.setLaserVisibility();
            }
        }

        /// <summary>
        /// Reactivates the parent, moves the menu back to its default location and then refreshes
        /// the laser, the reverse of menuHidden.
        /// </summary>
        internal static void menuShown(GameObject gameObject)
        {
            if (HMDUIManager.Instance != null)
            {
                gameObject.transform.parent.gameObject.SetActive(true);
                HMDUIManager.Instance.resetMenuLocation();
                HMDUIManager.Instance.setLaserVisibility();
            }
        }

        /// <summary>
        /// Direct-connect mode always counts as movable. Otherwise the listed pre-experience
        /// screens return false, and every other state, including calibration and running states,
        /// returns true.
        /// </summary>
        internal static bool inMoveableCameraState()
        {
            if (!Settings.connectDirectlyToICE)
            {
                switch (currentState)
                {
                    case UIState.Initial:
                    case UIState.ClientChoice:
                    case UIState.TutorialBeforeDiscovery:
                    case UIState.Discovery:
                    case UIState.EnterExperienceCode:
                    case UIState.UseIPInProperties:
                    case UIState.AutoConnectToIPInProperties:
                    case UIState.IntendToQuit:
                        {
                            // these are specialized screens that don't have
                            // menus to influence camera for slower, smaller movements
                            return false;
                        }
                }
            }

            return true;
        }

        /// <summary>
        /// Example: from EnterExperienceCode it goes straight back to Discovery without asking.
        /// From Running or any in-experience screen it asks first. From other states, such as
        /// calibration, it only logs.
        /// </summary>
        internal static void TopLeftButtonExecuteAction()
        {
            Debug.Log("Back Button or Leave Experience Button Clicked.");

            if (getState() == UIState.EnterExperienceCode)
            {
                ApplicationUIState.setUIState(UIState.Discovery);
            }
            else if (backButtonToExperiencesAvailable())
            {
                ApplicationUIState.showYesNoDialog("Leave Experience?",
                                                     "Are you sure you want to leave this Experience?",
                                                    () => // yes function
                                                    {
                                                        ApplicationUIState.ReconnectYesAction();
                                                    },
                                                    () => // no function
                                                    {
                                                        ApplicationUIState.ReconnectNoAction();
                                                    });
            }
        }

        /// <summary>
        /// True for Running and seven in-experience screens. RunningBeforeCalibrating and the
        /// calibration states are excluded.
        /// </summary>
        private static bool backButtonToExperiencesAvailable()
        {
            return getState() == UIState.Running
                                || getState() == UIState.RunningWithMenu
                                || getState() == UIState.StagesAndViewpoints
                                || getState() == UIState.Participants
                                || getState() == UIState.Tutorial
                                || getState() == UIState.UserProfile
                                || getState() == UIState.HelpVideoChoices
                                || getState() == UIState.PlayVideo;
        }

        /// <summary>
        /// Any OK dialog is closed and the connection is closed with USER as the source before
        /// switching. Running is not Initial or ClientChoice, so the tutorial redirect is skipped
        /// and the Discovery case restarts server and broker discovery.
        /// </summary>
        private static void ReconnectYesAction()
        {
            ApplicationUIState.closeOKDialog();
            ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);

            ApplicationUIState.setUIState(UIState.Discovery);
        }

        /// <summary>
        /// Hides the OK dialog on every UI that exists. Desktop picks the ZENBEVIO or IxvoVo variant
        /// the same way showOKDialog does.
        /// </summary>
        private static void closeOKDialog()
        {
            if (DesktopUI.Instance != null)
            {
                (Settings.connectDirectlyToICE ? DesktopUI.Instance.ICE3DOKDialog : DesktopUI.Instance.IxvoVoOKDialog).Hide();
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.OKDialog.Hide();
            }
        }

        /// <summary>
        /// Declining leaves the connection and the UI state untouched.
        /// </summary>
        private static void ReconnectNoAction()
        {
        }

        private void Start()
        {
        }

        private void Update()
        {
        }

        /// <summary>
        /// Sent to every UI that exists. The desktop title bar is updated only for the NORMAL_3D
        /// client type.
        /// </summary>
        internal static void setTitleBarText(string newText)
        {
            if (MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.SetTitleBarText(newText);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.SetTitleBarText(newText);
            }
            if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                DesktopUI.Instance.IxvoVoTitleBar.GetComponent<TitleBarUIActions>().SetTitleText(newText);
            }
        }

        /// <summary>
        /// Every matching UI shows its own dialog at once, and each is handed the same action. The
        /// desktop variant is chosen by connectDirectlyToICE.
        /// </summary>
        internal static void showOKDialog(string title, string body, Action action, OKDialog.DialogVerticalPlacement verticalPlacement = OKDialog.DialogVerticalPlacement.Centered)
        { // to suit different clients dialogs are placed at top or bottom/centered
            if (MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.OKDialog.Show(title, body, action, verticalPlacement);
            }
            if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                (Settings.connectDirectlyToICE ? DesktopUI.Instance.ICE3DOKDialog : DesktopUI.Instance.IxvoVoOKDialog).Show(title, body, action, verticalPlacement);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.OKDialog.Show(title, body, action, verticalPlacement);
            }
        }

        internal static UIState getState()
        {
            return currentState;
        }

        /// <summary>
        /// The toggle arguments default to no toggle. The desktop dialog variant is chosen by
        /// connectDirectlyToICE, as for the OK dialog.
        /// </summary>
        internal static void showYesNoDialog(string title, string body, Action yesAction, Action noAction, bool showToggle = false, bool initialToggleState = false, Action toggleAction = null, string toggleText = null)
        {
            if (MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.YesNoDialog.Show(title, body, yesAction, noAction, showToggle, initialToggleState, toggleAction, toggleText);
            }
            if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                (Settings.connectDirectlyToICE ? DesktopUI.Instance.ZENBEVIOYesNoDialog : DesktopUI.Instance.IxvoVoYesNoDialog).Show(title, body, yesAction, noAction, showToggle, initialToggleState, toggleAction, toggleText);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.YesNoDialog.Show(title, body, yesAction, noAction, showToggle, initialToggleState, toggleAction, toggleText);
            }
        }
        /// <summary>
        /// Covers only the desktop and HMD UIs. Button labels default to Yes and No.
        /// </summary>
        internal static void showTwoButtonDialog(string title, string body, Action yesAction, Action noAction, string firstText = "Yes", string secondText = "No")
        {
            if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                (Settings.connectDirectlyToICE ? DesktopUI.Instance.ZENBEVIOTwoButtonDialog : DesktopUI.Instance.IxvoVoTwoButtonDialog).Show(title, body, yesAction, noAction, firstText, secondText);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.TwoButtonDialog.Show(title, body, yesAction, noAction, firstText, secondText);
            }
        }

        /// <summary>
        /// Forwards the id to each participant list present. The desktop list is updated without
        /// the client-type check used for dialogs.
        /// </summary>
        internal static void updateParticipant(long uniqueSelfId)
        {
            if (DesktopUI.Instance != null)
            {
                DesktopUI.Instance.ParticipantsUI.updateParticipant(uniqueSelfId);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.ParticipantsUI.updateParticipant(uniqueSelfId);
            }
        }

        internal static void updateParticipantColorIcon(Color newColor)
        {
            if (DesktopUI.Instance != null)
            {
                DesktopUI.Instance.SideBarUI.updateAvatarColor(newColor);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.SideBarUI.updateAvatarColor(newColor);
            }
        }

        /// <summary>
        /// setUIState calls this with an empty string on the Initial or ClientChoice to Discovery
        /// path, which blanks the avatar name on both side bars.
        /// </summary>
        internal static void updateParticipantName(string identifier)
        {
            if (DesktopUI.Instance != null)
            {
                DesktopUI.Instance.SideBarUI.updateAvatarName(identifier);
            }
            if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.SideBarUI.updateAvatarName(identifier);
            }
        }

        /// <summary>
        /// Only the exact Running state qualifies; RunningWithMenu and the other in-experience
        /// states drop the message.
        /// </summary>
        internal static void displayInfoIfRunning(string infoTextString, float secs = 3f, bool force = true)
        {
            if (getState() == UIState.Running)
            {
                displayInfo(infoTextString, secs, force);
            }
        }

        /// <summary>
        /// Needs a DesktopUI to exist but writes through the StatusBarUIActions singleton. secs
        /// defaults to 3 and force to true.
        /// </summary>
        internal static void displayInfo(string infoTextString, float secs = 3f, bool force = true)
        {
            if (DesktopUI.Instance != null)
            {
                StatusBarUIActions.Instance.displayInfo(infoTextString, secs: secs, force: force);
            }
        }
    }
}

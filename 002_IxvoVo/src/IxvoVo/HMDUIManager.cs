/*
 * Runs the headset menu: it shows or hides menu buttons and scene objects to match the current
 * application UI state, and passes button clicks on as state changes in Calibration,
 * ConnectionManager, ApplicationUIState and related singletons. Most click handlers change the
 * state or a calibration flag first and then call the update methods, because those methods read
 * the new state to decide what is shown or clickable. updateActiveObjectsInView switches between
 * the connected scene and the menu scene, and runs a coroutine that can wait for the first texture
 * before showing the scene. Other components reach this manager through the static Instance, which
 * is set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Collections;
using TMPro;

namespace IxvoVo
{
    public class HMDUIManager : MonoBehaviour
    {
        /// <summary>
        /// Scene references set in the inspector. Apart from Cursor, they are used without null
        /// checks, so each one that a method touches must be assigned or that method throws.
        /// </summary>
        public InputField IPInputField;
        public GameObject UIRoot;
        public GameObject BackgroundRoot;
        public GameObject MenuRoot;
        public SideBarUIActions SideBarUI;

        public GameObject CalibrationRoot;

        public Text CalibrationFeedbackText;
        public Image TutorialImage;
        public GameObject ButtonGrid;
        public GameObject ButtonPrefab;

        /// <summary>
        /// Optional cursor object. Every use is null-checked, so the scene may leave it unassigned.
        /// </summary>
        public GameObject Cursor;
        public StagesUIActions StagesUIRoot;
        public GameObject CenterPanel;
        public UserProfileUI ProfileUI;
        public ParticipantsUIActions ParticipantsUI;

        public MarketingUIActions MarketingUI;
        public HelpVideosUI HelpVideosUI;

        public PlayVideoCanvasUI PlayVideoCanvasUI;

        public GameObject FilesUIRoot;

        public Button CalibrateMenuButton;
        public Button StagesAndViewpointsButton;
        public Button LoadFileButton;
        public Button ReconnectButton;
        public Button UseAdvancedCalibrationButton;
        public Button SimpleCalibrationButton;
        public Button DeleteAllAnchorsButton;
        public Button DeleteStageAnchorsButton;
        public Button DeleteFixedAnchorsButton;
        public Button RedoExistingSimpleCalibrationButton;
        public Button UseExistingSimpleCalibrationButton;
        public Button CloseButton;
        public DiscoveryUI DiscoveryUI;

        public GameObject EnterCodeUI;

        public TitleBarUIActions TitleBar;

        public SimpleCalibrationUI SimpleCalibrationUI;

        public Button TitleBarMenuButton;

        public PerformanceOptionsUI PerformanceOptionsUI;

        public YesNoDialog YesNoDialog;
        public TwoButtonDialog TwoButtonDialog;
        public OKDialog OKDialog;
        public ThreeButtonDialog ThreeButtonDialog;
        public SixButtonDialog SixButtonDialog;

        /// <summary>
        /// Marker buttons keyed by id. ButtonClicked matches a button by its child Text label
        /// against the id, so each label must equal its key for the highlight to land on the right
        /// button.
        /// </summary>
        Dictionary<string, GameObject> buttonInstances = new Dictionary<string, GameObject>();

        /// <summary>
        /// Set in Awake. If more than one instance exists, the last one to wake wins.
        /// </summary>
        public static HMDUIManager Instance;

        internal bool hasSpatialAnchorsCapability;

        /// <summary>
        /// PlayerPrefs key for the last address or code that was entered. saveAndConnectToIPAddress
        /// writes it and getDefaultIPAddress reads it.
        /// </summary>
        public const string LAST_STORED_IP_ADDRESS_STRING = "recentIPAddress";

        GameObject InteractiveMeshCursor;
        Dictionary<string, string> addedDeleteListener = new Dictionary<string, string>();

        void Awake()
        {
            // Assigned in Awake rather than Start so other components can use Instance in their
            // own Start.
            Instance = this;
        }

        void Start()
        {
            // The GraphicRaycaster is turned on only for WMR and HoloLens clients. Other clients
            // keep whatever the scene set. The GetComponent call needs a GraphicRaycaster on this
            // same object.
            if (ClientChooser.GetClientType()==ClientChooser.ClientType.WMR || ClientChooser.GetClientType()==ClientChooser.ClientType.HOLOLENS)
            {
                GetComponent<GraphicRaycaster>().enabled=true;
            }
            // Start overwrites both Settings values with fixed values, so any value stored earlier
            // is replaced.
            Settings.ConnectionPin = "pass";
            Settings.ClientCalibrationMode = "FFA";

            // The mesh cursor is looked up by name once. If it is missing, the field stays null
            // and setSimpleCursorActive skips it.
            if (InteractiveMeshCursor == null)
            {
                InteractiveMeshCursor = GameObject.Find("InteractiveMeshCursor");
            }
        }

        internal void SetDominantHandPointing()
        {
            UserInteractionManager.Instance.setDominantHandPointing();
        }

        internal void SetDominantHandNeutral()
        {
            UserInteractionManager.Instance.setDominantHandNeutral();
        }

        public void SetTutorialText(string text)
        {
            CalibrationFeedbackText.text = text;
        }

        public void SetTutorialImage(Sprite image)
        {
            TutorialImage.gameObject.SetActive(true);
            TutorialImage.sprite = image;
        }

        void updateWorldCalibrationMarkerButtons()
        {
        }

        void updateButtonInstanceAnchorButton(GameObject buttonInstance)
        {
        }

        /// <summary>
        /// The value is saved before it is checked, so a code as well as an address is remembered
        /// and getDefaultIPAddress returns it next time.
        /// </summary>
        internal void saveAndConnectToIPAddress(String defaultIPAddress)
        {
            PlayerPrefs.SetString(LAST_STORED_IP_ADDRESS_STRING, defaultIPAddress);
            PlayerPrefs.Save();

            // Splits on dots and drops empty parts. Four parts, such as w.x.y.z or even w..x.y.z,
            // count as an address and go to the relay server. Anything else, such as a plain code
            // with no dots (one part), goes to the hub lookup as a coroutine on ConnectionManager.
            if (defaultIPAddress.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length==4)
            {
                ConnectionManager.Instance.ConnectToRelayServer(defaultIPAddress);
            } else
            {
                ConnectionManager.Instance.StartCoroutine(IxvoVoHub.getExperience(defaultIPAddress, ConnectionManager.Instance));
            }
        }


        String defaultIPAddress;
        /// <summary>
        /// Returns the stored value, or ConnectionManager.IceIPAddress when nothing or an empty
        /// string is stored. The result is also cached in the field above.
        /// </summary>
        internal String getDefaultIPAddress()
        {
            defaultIPAddress = PlayerPrefs.GetString(LAST_STORED_IP_ADDRESS_STRING);
            if (String.IsNullOrEmpty(defaultIPAddress))
            {
                defaultIPAddress = ConnectionManager.IceIPAddress;
            }
            return defaultIPAddress;
        }

        void CreateButtonFor(string id)
        {
        }

        /// <summary>
        /// Two exclusive groups. In AnchorCalibration or SimpleCalibration, only the
        /// calibration-choice buttons show, and the advanced button only in AnchorCalibration. In
        /// every other state, the normal menu buttons show, and the Redo/Use-existing pair shows
        /// only in SimpleCalibration.
        /// </summary>
        internal void updateMenuButtons()
        {
            if (ApplicationUIState.getState()==UIState.AnchorCalibration || ApplicationUIState.getState()==UIState.SimpleCalibration)
            {
                if (ApplicationUIState.getState()==UIState.AnchorCalibration)
                {
                    UseAdvancedCalibrationButton.gameObject.SetActive(true);
                } else
                {
                    UseAdvancedCalibrationButton.gameObject.SetActive(false);
                }
                SimpleCalibrationButton.gameObject.SetActive(true);
                StagesAndViewpointsButton.gameObject.SetActive(false);
                CalibrateMenuButton.gameObject.SetActive(false);
                ReconnectButton.gameObject.SetActive(false);
                LoadFileButton.gameObject.SetActive(false);
            } else
            {
                UseAdvancedCalibrationButton.gameObject.SetActive(false);
                SimpleCalibrationButton.gameObject.SetActive(false);
                StagesAndViewpointsButton.gameObject.SetActive(true);
                CalibrateMenuButton.gameObject.SetActive(true);
                // Calibration stays visible but cannot be clicked on the Rift/OptiTrack client or
                // when selfTelemetryFromFlurry is set.
                if (ClientChooser.GetClientType()==ClientChooser.ClientType.RIFT_OPTITRACK || Settings.selfTelemetryFromFlurry)
                {
                    CalibrateMenuButton.interactable = false;
                } else
                {
                    CalibrateMenuButton.interactable = true;
                }
                ReconnectButton.gameObject.SetActive(true);
                // Greyed out after a reconnect has been clicked, until UserInteractionManager
                // clears reconnectClicked and this method runs again.
                if (UserInteractionManager.Instance.reconnectClicked)
                {
                    ReconnectButton.interactable = false;
                } else
                {
                    ReconnectButton.interactable = true;
                }
                // Loading a file is offered only to the host.
                if (Settings.isHost)
                {
                    LoadFileButton.gameObject.SetActive(true);
                } else
                {
                    LoadFileButton.gameObject.SetActive(false);
                }
            }

            if (ApplicationUIState.getState()==UIState.SimpleCalibration)
            {
                RedoExistingSimpleCalibrationButton.gameObject.SetActive(true);
                UseExistingSimpleCalibrationButton.gameObject.SetActive(true);
            } else
            {
                RedoExistingSimpleCalibrationButton.gameObject.SetActive(false);
                UseExistingSimpleCalibrationButton.gameObject.SetActive(false);
            }
        }

        internal void updateDeleteAnchorsButtons()
        {
            DeleteAllAnchorsButton.gameObject.SetActive(false);
            DeleteStageAnchorsButton.gameObject.SetActive(false);
            DeleteFixedAnchorsButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Undoes the highlight from ButtonClicked: every marker button goes back to white and all
        /// child buttons become clickable again.
        /// </summary>
        internal void updateAnchorsButtons()
        {
            foreach (GameObject buttonInstance in buttonInstances.Values)
            {
                Text label = buttonInstance.GetComponentInChildren<Text>();
                Image image = buttonInstance.GetComponent<Image>();
                image.color = Color.white;
                foreach (Button buttonToChange in buttonInstance.GetComponentsInChildren<Button>())
                {
                    buttonToChange.interactable = true;
                }
            }
        }

        internal void updateCloseButton()
        {
            UIState uiState = ApplicationUIState.getState();
            // Only standard VR clients change Close. It is disabled on the experience-code screen
            // and enabled in any other state. On other clients the button is left untouched.
            if (ClientChooser.isStandardVR())
            {
                CloseButton.interactable = uiState!=UIState.EnterExperienceCode;
            }
        }

        internal void updateStagesAndViewpointsButton()
        {
            bool isValid = false;
            // Stages can be opened only when simple calibration is chosen or the client is
            // standard VR, and at least one VR destination exists. For example, a standard VR
            // client with 0 destinations gets a disabled button.
            if (Calibration.Instance.SimpleCalibrationMethodSelected || ClientChooser.isStandardVR())
            {
                if (EntityManager.Instance.getVRDestinationsCount()>0)
                {
                    isValid = true;
                }
            }
            StagesAndViewpointsButton.interactable = isValid;
        }

        /// <summary>
        /// An unknown id removes nothing, but the menu and Close buttons are still refreshed.
        /// </summary>
        void DestroyButtonFor(string id)
        {
            if (buttonInstances.ContainsKey(id))
            {
                Destroy(buttonInstances[id]);
                buttonInstances.Remove(id);
            }
            updateMenuButtons();
            updateCloseButton();
        }

        internal void resetMenuLocation()
        {
            // The menu is repositioned only while Running. In other states the call does nothing.
            if (ApplicationUIState.getState() == UIState.Running)
            {
                GetComponent<BillboardMenu>().resetMenuLocationIfApplicable();
            }
        }

        void ButtonClicked(string buttonId)
        {
            // Only one marker can be calibrated at a time. Clicks are ignored while
            // currentlyCalibratingMarker is set, and nothing in this class sets it back to null.
            if (currentlyCalibratingMarker != null)
            {
                return;
            }
            currentlyCalibratingMarker = buttonId;

            // Locks every marker button and colours the chosen one green and all others light
            // purple. updateAnchorsButtons reverses this.
            foreach (GameObject buttonInstance in buttonInstances.Values)
            {
                Text label = buttonInstance.GetComponentInChildren<Text>();
                foreach (Button buttonToChange in buttonInstance.GetComponentsInChildren<Button>())
                {
                    buttonToChange.interactable = false;
                }
                Image image = buttonInstance.GetComponent<Image>();
                if (label.text.Equals(buttonId))
                {
                    image.color = Color.green;
                } else
                {
                    image.color = new Color(0.75f, 0.5f, 1.0f);
                }
            }

            // Picking a marker switches away from simple calibration and resets the camera objects
            // before marker calibration begins.
            Calibration.Instance.SimpleCalibrationMethodSelected = false;
            Calibration.Instance.resetCameraObjects();
            if (Cursor != null)
            {
                Cursor.SetActive(false);
            }
        }

        public void CalibrateToFixedLocationsButtonClicked()
        {
            // The UI state is set before the calibration manager enters ChoosingMarker, so
            // anything that reacts to either change sees calibration-with-anchors as active.
            ApplicationUIState.setUIState(UIState.CalibratingWithAnchors);
            CalibrationManager.Instance.SetState(CalibrationManager.GestureCalibrationState.ChoosingMarker);
            useAdvancedCalibrationMode(false);
        }

        public void UseAdvancedCalibrationButtonClicked()
        {
            if (Cursor != null)
            {
                Cursor.SetActive(false);
            }
            useAdvancedCalibrationMode(true);
        }

        public void useAdvancedCalibrationMode(bool doFinish)
        {
            Calibration.Instance.SimpleCalibrationMethodSelected = false;
        }

        public void UseExistingSimpleCalibrationButtonClicked()
        {
            Calibration.Instance.SimpleCalibrationMethodSelected = true;
            ApplicationUIState.setUIState(UIState.Running);
        }

        public void RedoExistingSimpleCalibrationButtonClicked()
        {
            // Clears the stage anchors before calibration restarts, so the new simple calibration
            // does not start on the old anchors.
            DeleteStageAnchorsButtonAction();
            proceedToCalibratingForStages();
        }

        public void SimpleCalibrationButtonClicked()
        {
            proceedToCalibratingForStages();
        }

        /// <summary>
        /// Marks simple calibration as chosen. HoloLens goes through the tutorial flow, with the
        /// cursor hidden and the camera objects reset first. Other clients go straight to
        /// CalibratingSimpleOnly.
        /// </summary>
        void proceedToCalibratingForStages()
        {
            Calibration.Instance.SimpleCalibrationMethodSelected = true;
            if (ClientChooser.GetClientType()==ClientChooser.ClientType.HOLOLENS)
            {
                if (Cursor != null)
                {
                    Cursor.SetActive(false);
                }
                Calibration.Instance.resetCameraObjects();
                ApplicationUIState.setUIState(UIState.CalibratingWithTutorial);
            } else
            {
                ApplicationUIState.setUIState(UIState.CalibratingSimpleOnly);
            }
        }

        public void SkipCalibration()
        {
            ApplicationUIState.setUIState(UIState.Running);
            // The UI state becomes Running before the hand controller leaves calibration.
            HandControllerInput.exitCalibration();
        }

        private void DeleteStageAnchorsButtonAction()
        {
        }

        public void DeleteStageAnchorsButtonClicked()
        {
            // Plays the confirm sound through this manager's AudioSource, at a volume of 0.1.
            SoundManager.Instance.playClip(Instance.GetComponent<AudioSource>(), SoundManager.ClipChoice.Apply1, 0.1f);

            // Remembers that simple calibration was active when the anchors were deleted.
            // closeTriggersUseAdvanced is set here only and is never reset to false in this class.
            if (Calibration.Instance.SimpleCalibrationMethodSelected)
            {
                closeTriggersUseAdvanced = true;
            }
            DeleteStageAnchorsButtonAction();
            // The state is set to AnchorCalibration before the refresh calls, because
            // updateMenuButtons and updateCloseButton read it.
            ApplicationUIState.setUIState(UIState.AnchorCalibration);
            updateDeleteAnchorsButtons();
            updateStagesAndViewpointsButton();
            updateMenuButtons();
            updateWorldCalibrationMarkerButtons();
            updateCloseButton();
        }

        public void DeleteFixedAnchorsButtonClicked()
        {
            SoundManager.Instance.playClip(Instance.GetComponent<AudioSource>(), SoundManager.ClipChoice.Apply1, 0.1f);

            updateDeleteAnchorsButtons();
            updateStagesAndViewpointsButton();
            updateMenuButtons();
            updateWorldCalibrationMarkerButtons();
            updateCloseButton();
        }

        public void DeleteAllButtonClicked()
        {
            SoundManager.Instance.playClip(Instance.GetComponent<AudioSource>(), SoundManager.ClipChoice.Apply1, 0.1f);

            // Clears both the selected method and the calibrated-ever flag, then resets the camera
            // objects, so calibration starts over from nothing.
            Calibration.Instance.SimpleCalibrationMethodSelected = false;
            Calibration.hasEverCalibrated = false;
            Calibration.Instance.resetCameraObjects();

            updateDeleteAnchorsButtons();
            updateStagesAndViewpointsButton();
            updateMenuButtons();
            updateWorldCalibrationMarkerButtons();
            updateCloseButton();
        }

        public void StagesButtonClicked()
        {
            ApplicationUIState.setUIState(UIState.StagesAndViewpoints);
            // Switches to the stages view, then fills the destination list starting from 0.
            Calibration.Instance.fillVRDestinationsList(0);
        }

        public void ReconnectButtonClicked()
        {
            UserInteractionManager.Instance.executeReconnectAction();
        }

        public void MeasuringToolButtonClicked()
        {
            MeasuringToolManager.Instance.toggleEnabled();
            ApplicationUIState.setUIState(UIState.Running);
        }

        public void LoadFileButtonClicked()
        {
            ApplicationUIState.setUIState(UIState.ChoosingFile);
        }

        public void CalibrateMenuButtonClicked()
        {
            // HoloLens and WMR open the anchor-calibration choice menu. Every other client goes
            // straight to simple calibration.
            if (ClientChooser.GetClientType()==ClientChooser.ClientType.HOLOLENS || ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                ApplicationUIState.setUIState(UIState.AnchorCalibration);
            } else
            {
                ApplicationUIState.setUIState(UIState.CalibratingSimpleOnly);
            }
        }

        /// <summary>
        /// Looks up the VR text object first and falls back to the other name. Returns null if
        /// neither object exists in the scene.
        /// </summary>
        public GameObject GetCalibrationTextObject()
        {
            GameObject retVal = GameObject.Find("VRCalibrationText");

            if (retVal==null)
            {
                retVal = GameObject.Find("CalibrationMessage");
            }

            return retVal;
        }

        public void SetTitleBarText(string newText)
        {
            // TitleBar already has the TitleBarUIActions type, so GetComponent finds that
            // component or another one on the same object.
            TitleBar.GetComponent<TitleBarUIActions>().SetTitleText(newText);
        }

        public void setSimpleCursorActive(bool active)
        {
            if (Cursor!=null)
            {
                Cursor.SetActive(active);
            }
            if (InteractiveMeshCursor!=null)
            {
                InteractiveMeshCursor.SetActive(active);
            }
        }

        /// <summary>
        /// True only while connected and in a state that shows the experience scene. When
        /// disconnected, this returns false in every state, so updateActiveObjectsInView shows the
        /// menu scene instead.
        /// </summary>
        bool areSceneGeometryObjectsActive(UIState uiState)
        {
            if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
            {
                if (uiState==UIState.Running
                    || uiState==UIState.CalibratingWithAnchors
                    || uiState==UIState.CalibratingSimpleOnly
                    || uiState==UIState.OverviewMap
                    || uiState==UIState.StagesAndViewpoints
                    || uiState==UIState.CalibratingWithTutorial
                    || uiState==UIState.PlayVideo
                    || uiState==UIState.PostInit
                     )
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Uses a different set of states than areSceneGeometryObjectsActive. HelpVideoChoices is
        /// included, and Running, tutorial calibration, PlayVideo and PostInit are left out. Here
        /// too, being disconnected always gives false.
        /// </summary>
        internal bool areWristMenuObjectsVisible(UIState uiState)
        {
            if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
            {
                if (uiState == UIState.CalibratingWithAnchors
                    || uiState == UIState.CalibratingSimpleOnly
                    || uiState == UIState.OverviewMap
                    || uiState == UIState.StagesAndViewpoints
                    || uiState == UIState.HelpVideoChoices
                    )
                {
                    return true;
                }
            }
            return false;
        }

        object changeMenuScapeLobbyVisibilityLock = new object();
        int changeMenuScapeLobbyVisibilityLockCount;
        /// <summary>
        /// With immediate set, the menu scene is switched in the same frame. Otherwise the
        /// coroutine switches it later, possibly after the first texture arrives, so the scene
        /// geometry and the menu scene can both be visible or both hidden for a while.
        /// </summary>
        public void updateActiveObjectsInView(UIState oldState, UIState uiState, bool immediate = false)
        {
            bool areSceneGeometryObjectsActive1 = areSceneGeometryObjectsActive(uiState);

            if (areSceneGeometryObjectsActive1)
            {
                // The scene and the entity root always follow the same flag, so they show or hide
                // together.
                ICEscapesManager.Instance.showCurrentIceScape();
            } else
            {
                ICEscapesManager.Instance.hideCurrentIceScape();
            }

            EntityManager.Instance.getIceEntitiesRootObject().SetActive(areSceneGeometryObjectsActive1);

            if (immediate)
            {
                ClientChooser.instance.menuScape.SetActive(!areSceneGeometryObjectsActive1);
            } else
            {
                StartCoroutine(changeMenuScapeLobbyVisibility(oldState, uiState));
            }

            // When the scene is shown, the current style, background and lighting are applied
            // again. When it is hidden, the menu gets the classic style, a black solid background
            // and no ambient light.
            if (areSceneGeometryObjectsActive1)
            {
                // Force this to have been called once.
                RenderingManager.Instance.set3dStyleInternal(RenderingManager.Instance.current3dStyle, true, true, false);
                EntityManager.Instance.updateBackgroundChoice(RenderingManager.Instance.backgroundChoice, EntityManager.Instance.solidColor);
                RenderingManager.Instance.updateAmbientLighting();
                EntityManager.Instance.requestUpdateLightsWithShadows();
            } else
            {
                // Restore classic.
                RenderingManager.Instance.set3dStyleInternal(RenderingManager.Styles3DEnum.CLASSIC, true, false, false);
                EntityManager.Instance.updateBackgroundChoice(EntityManager.BackgroundPaintType.SOLID_COLOR, Color.black);
                RenderingManager.Instance.turnOffAmbientLighting();
            }
        }

        /// <summary>
        /// Waits one frame first, so the state change that started it has taken effect before the
        /// flag is read.
        /// </summary>
        IEnumerator changeMenuScapeLobbyVisibility(UIState oldState, UIState uiState)
        {
            yield return null;
            lock (changeMenuScapeLobbyVisibilityLock)
            {
                // If another run of this coroutine is still in progress, the new one exits at
                // once. The counter goes only from 0 to 1 and back, and the running coroutine
                // reads the state again when it finishes.
                if (changeMenuScapeLobbyVisibilityLockCount>0)
                {
                    yield break;
                }
                changeMenuScapeLobbyVisibilityLockCount++;
            }

            // Coming from a discovery or connect screen into Running, the menu scene stays up
            // until the first texture arrives, checked every 0.2 seconds. The state is then read
            // again because it may have changed during the wait.
            if (oldState == UIState.Discovery || oldState == UIState.EnterExperienceCode || oldState==UIState.UseIPInProperties || oldState == UIState.AutoConnectToIPInProperties)
            {
                if (uiState == UIState.Running)
                {
                    while (!SceneManager.Instance.receivedAnyTexture)
                    {
                        yield return new WaitForSeconds(0.2f);
                    }
                    uiState = ApplicationUIState.getState();
                }
            }

            bool areSceneGeometryObjectsActive1 = areSceneGeometryObjectsActive(uiState);
            // Menu scene visibility is always the opposite of the scene geometry flag for the
            // final state.
            ClientChooser.instance.menuScape.SetActive(!areSceneGeometryObjectsActive1);

            lock (changeMenuScapeLobbyVisibilityLock)
            {
                changeMenuScapeLobbyVisibilityLockCount--;
            }

            yield break;
        }

        internal static void updateHandState()
        {
            // Pointing and Neutral are passed on unchanged. Grabbing is shown as Neutral. Any
            // other value leaves the hand as it is.
            HandControllerInput.HandAnimationState handAnimationState = HandControllerInput.GetHandPositionForCurrentState();
            if (handAnimationState == HandControllerInput.HandAnimationState.Pointing || handAnimationState == HandControllerInput.HandAnimationState.Neutral)
            {
                UserInteractionManager.Instance.setDominantHandState(handAnimationState);
            } else if (handAnimationState == HandControllerInput.HandAnimationState.Grabbing)
            {
                UserInteractionManager.Instance.setDominantHandState(HandControllerInput.HandAnimationState.Neutral);
            }
        }

        internal void findLaserBeamObjectIfNotFound()
        {
            // Looks up the helpers only while laserBeam is null. If the container is missing,
            // nothing is cached, and the next call tries again.
            if (laserBeam == null)
            {
                Transform laserBeamContainer = transform.Find("IceOvrUIHelpers");
                if (laserBeamContainer != null)
                {
                    handSwitcher = laserBeamContainer.GetComponentInChildren<CurvedUI.CurvedUIHandSwitcher>();
                    laserBeam = handSwitcher.getLaserBeam().GetComponent<CurvedUI.CurvedUILaserBeam>();
                    uiOculusLaserPointer = laserBeamContainer.GetComponentInChildren<LineRenderer>();
                    uiOculusCursorSphere = laserBeamContainer.GetComponentInChildren<MeshRenderer>();
                }
            }
        }

        internal void resetVRCameraUI()
        {
            // Only Oculus clients are affected. The camera child is found once and cached, then
            // hidden each time this runs.
            if (ClientChooser.isOculusClient(false))
            {
                if (vrCameraUI == null)
                {
                    Transform vrCameraUITransform = ClientChooser.getMainCamera().transform.Find("VRCameraUI");
                    if (vrCameraUITransform != null)
                    {
                        vrCameraUI = vrCameraUITransform.gameObject;
                    }
                }

                if (vrCameraUI != null)
                {
                    vrCameraUI.SetActive(false);
                }
            }
        }

        internal GameObject vrCameraUI;

        LineRenderer uiOculusLaserPointer;
        MeshRenderer uiOculusCursorSphere;
        CurvedUI.CurvedUILaserBeam laserBeam;
        CurvedUI.CurvedUIHandSwitcher handSwitcher;
        internal void setLaserVisibility()
        {
            // The laser is shown outside Running, or in Running while a dialog or the performance
            // options are open. For example, in Running with an OK dialog open, isVisible is true.
            bool isVisible = ApplicationUIState.getState() != UIState.Running;
            if (!isVisible)
            {
                isVisible = popupIsVisible();
            }

            if (!isVisible)
            {
                isVisible = PerformanceOptionsUI.isVisible();
            }

            if (laserBeam != null)
            {
                laserBeam.gameObject.SetActive(isVisible);
            }
            // When the laser is hidden, the billboard menu is told that the menu is hidden.
            if (!isVisible)
            {
                GetComponent<BillboardMenu>().menuHidden();
            }

            if (uiOculusLaserPointer != null)
            {
                uiOculusLaserPointer.enabled = isVisible;
            }
            if (uiOculusCursorSphere != null)
            {
                uiOculusCursorSphere.enabled = isVisible;
            }
        }

        internal bool popupIsVisible()
        {
            bool isVisible = false;
            // Checks activeSelf on each of the five dialogs, so a dialog counts as shown even if
            // one of its parents is inactive.
            if (OKDialog.gameObject.activeSelf || TwoButtonDialog.gameObject.activeSelf || YesNoDialog.gameObject.activeSelf || ThreeButtonDialog.gameObject.activeSelf || SixButtonDialog.gameObject.activeSelf)
            {
                isVisible = true;
            }
            return isVisible;
        }

        static bool isLaserVisible(UIState newState)
        {
            return newState != UIState.Running;
        }

        internal static void addTouchableToAllComponents(Transform transform)
        {
            // I need a CurvedUIVertexEffect on each object in this hierarchy, so that its graphics will be curved, and a CurvedUITMP if it has a TMP element.
            RectTransform[] allRectTransforms = transform.GetComponentsInChildren<RectTransform>(true);
            // The hierarchy includes inactive children because of the true argument. Each
            // component is added only when it is missing, so calling this again on the same tree
            // adds no duplicates.
            foreach (RectTransform rectTransformInAllRectTransform in allRectTransforms)
            {
                if (rectTransformInAllRectTransform.gameObject.GetComponent<CurvedUI.CurvedUIVertexEffect>()==null)
                {
                    rectTransformInAllRectTransform.gameObject.AddComponent<CurvedUI.CurvedUIVertexEffect>();
                }

                if (rectTransformInAllRectTransform.gameObject.GetComponent<TMPro.TextMeshProUGUI>()!=null && rectTransformInAllRectTransform.gameObject.GetComponent<CurvedUI.CurvedUITMP>()==null)
                {
                    rectTransformInAllRectTransform.gameObject.AddComponent<CurvedUI.CurvedUITMP>();
                }

                // Buttons marked with IgnoreTouchable are left out and get no TouchableUIButton.
                if (rectTransformInAllRectTransform.gameObject.GetComponent<UnityEngine.UI.Button>()!=null && rectTransformInAllRectTransform.gameObject.GetComponent<IgnoreTouchable>()==null && rectTransformInAllRectTransform.gameObject.GetComponent<TouchableUIButton>()==null)
                {
                    rectTransformInAllRectTransform.gameObject.AddComponent<TouchableUIButton>();
                }
            }
        }

        public void ConnectWithIPInProperties()
        {
            // Sets only the static ClientChooser flag. The connection itself is not started here.
            ClientChooser.multicastNotWorkingTrySomethingElse = true;
        }

        /// <summary>
        /// Public static flags that no method in this class reads or writes.
        /// </summary>
        public static bool obtainIPAddressAndConnect;
        public static bool obtainIPAddressFromUser;

        /// <summary>
        /// Id of the marker chosen in ButtonClicked. While it is not null, further marker clicks
        /// are ignored.
        /// </summary>
        internal string currentlyCalibratingMarker;

        bool closeTriggersUseAdvanced;
    }
}

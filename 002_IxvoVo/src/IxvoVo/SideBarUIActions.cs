/*
 * Drives a slide-out side menu and the sub-panel beside it. Its buttons change the application
 * state through ApplicationUIState, and animateOpenAndClose coroutines slide EntirePanel or
 * ContainerPanel; when closing, the new state is often set only after the slide ends.
 * updateButtons restyles buttons from the current UI and connection state, and it runs whenever
 * ConnectionManager reports a change. Positions are recomputed from RectTransform widths, with
 * fixed sizes and scale on head-mounted clients. Awake stores the component in the static Instance
 * for other code to reach.
 */
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoVo
{
    /// <summary>
    /// Unity component whose public methods serve as button callbacks and whose internal methods
    /// are called by the UI state logic.
    /// </summary>
    public class SideBarUIActions : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; if several of these components wake, the last one is kept.
        /// </summary>
        public static SideBarUIActions Instance;
        /// <summary>
        /// EntirePanel is the sliding menu, and its RectTransform width drives every position
        /// computed here. MenuPanel is deactivated by resetMenuPosition.
        /// </summary>
        public GameObject EntirePanel, MenuPanel;
        /// <summary>
        /// Sub-panel placed to the right of EntirePanel; its title is set in ContainerPanelText by
        /// OpenContainerPanel.
        /// </summary>
        public GameObject ContainerPanel;
        public TextMeshProUGUI ContainerPanelText;
        /// <summary>
        /// Its label and the two images are always switched together by updateMenuAndCloseButtonTo.
        /// </summary>
        public GameObject MenuAndCloseButton;
        public Image MenuButtonImage, CloseButtonImage;
        /// <summary>
        /// updateButtons shows at most one of these, and only while connected: VRBackButton on
        /// head-mounted clients and BackButton otherwise.
        /// </summary>
        public GameObject BackButton;
        public GameObject VRBackButton;
        public Text ExperienceNameText;
        public GameObject ProfileButton;
        public Image AvatarColorImage;
        public GameObject AvatarNameText;
        public GameObject StagesAndViewpointsButton, ParticipantsButton;
        public Text ParticipantsCount;
        public GameObject MeasurementToolButton;
        public GameObject TutorialButton;
        public GameObject HelpButton;
        public GameObject CalibrateButton;
        public GameObject PerformanceSettingsButton;

        /// <summary>
        /// The first two slide EntirePanel and the last two move ContainerPanel. Opening moves last
        /// 0.3 s and closing moves 0.2 s.
        /// </summary>
        enum AnimateMenu
        {
            ClosedToMenu,
            MenuToClosed,
            MenuToSubMenu,
            SubMenuToMenu
        }

        internal enum MenuButtonState
        {
            SaysMenu,
            SaysClose
        }

        /// <summary>
        /// ContainerPanel width in canvas units; updateContainerPlacement raises it to 1200 on
        /// head-mounted clients.
        /// </summary>
        private int containerWidth = 800;
        /// <summary>
        /// Write-only; a value of 3 displays as the text "3".
        /// </summary>
        public int ConnectedUsersCount
        {
            set { ParticipantsCount.text = value.ToString(); }
        }

        /// <summary>
        /// Text color of unfocused buttons, with equal red, green and blue and alpha 1.
        /// </summary>
        static Color darkGray = new Color(0x5e / 255.0f, 0x5e / 255.0f, 0x5e / 255.0f);
        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // Requires ConnectionManager.Instance to be set when Start runs.
            ConnectionManager.Instance.ConnectionStateChanged += SideBarConnectionStageChanged;
            // Must run before updateContainerPlacement, which insets the container by
            // EntirePanel's width. On head-mounted clients this call sets that width to 300, so
            // the container then starts 300 units from the left.
            resetMenuPosition();
            updateContainerPlacement();

            // New users who follow a link to the experience may not have previously calibrated
            if (ClientChooser.isHMD())
                this.CalibrateButton.SetActive(true);

            // On windowed clients these buttons are invisible until the pointer hovers over them.
            if (ClientChooser.isWindowedClient())
            {
                makeButtonTransparent(ParticipantsButton);
                makeButtonTransparent(StagesAndViewpointsButton);
                makeButtonTransparent(TutorialButton);
                makeButtonTransparent(PerformanceSettingsButton);
                makeButtonTransparent(HelpButton);
            }

            // On head-mounted clients OpenSupportPage shows the video panel instead of a web page,
            // so the label matches.
            if (ClientChooser.isHMD())
                HelpButton.GetComponentInChildren<Text>().text = "Video Help";
        }

        /// <summary>
        /// Needs an Image and an EventTrigger on the button, or GetComponent returns null and the
        /// calls fail. The sprite is removed, so hovering shows a plain white rectangle. Each call
        /// appends two entries, so calling it twice on a button would run both listeners twice.
        /// </summary>
        private void makeButtonTransparent(GameObject button)
        {
            Image image = button.GetComponent<Image>();
            image.sprite = null;
            image.color = Color.clear;

            EventTrigger trigger = button.GetComponent<EventTrigger>();

            EventTrigger.Entry enterEntry = new EventTrigger.Entry();
            enterEntry.eventID = EventTriggerType.PointerEnter;
            enterEntry.callback.AddListener((eventData) => { changeToOpaque(button); });
            trigger.triggers.Add(enterEntry);

            EventTrigger.Entry exitEntry = new EventTrigger.Entry();
            exitEntry.eventID = EventTriggerType.PointerExit;
            exitEntry.callback.AddListener((eventData) => { changeToTransparent(button); });
            trigger.triggers.Add(exitEntry);
        }

        private void changeToOpaque(GameObject button)
        {
            button.GetComponent<Image>().color = Color.white;
        }

        private void changeToTransparent(GameObject button)
        {
            button.GetComponent<Image>().color = Color.clear;
        }

        /// <summary>
        /// Continue switches to simple calibration and Cancel does nothing.
        /// </summary>
        public void CalibrateButtonClicked()
        {
            ApplicationUIState.showTwoButtonDialog("Recalibrate", "Would you like to recalibrate?\n\nIf you are with other people, use the same points when prompted.", delegate { ApplicationUIState.setUIState(UIState.CalibratingSimpleOnly); },
                    delegate { }, "Continue", "Cancel");
        }

        /// <summary>
        /// Events that repeat the same state are ignored. The UI state is read at call time because
        /// the event supplies only connection states.
        /// </summary>
        private void SideBarConnectionStageChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource disconnectionSource)
        {
            if (oldState != newState)
                updateButtons(ApplicationUIState.getState(), newState);
        }

        void Update()
        {

        }

        /// <summary>
        /// Toggle: a second press leaves the profile for the open menu.
        /// </summary>
        public void OpenProfile()
        {
            if (ApplicationUIState.getState() != UIState.UserProfile)
            {
                ApplicationUIState.setUIState(UIState.UserProfile);
            }
            else
            {
                ApplicationUIState.setUIState(UIState.RunningWithMenu);
            }
        }

        public void setTitleText(string newText)
        {
            ExperienceNameText.text = ConversionUtilities.ConvertFilenameToTitle(newText);
        }

        /// <summary>
        /// Both back buttons are first hidden and blanked, so only the branch below decides which
        /// one reappears. The Help button is not disabled offline, so help stays reachable.
        /// </summary>
        internal void updateButtons(UIState uiState, ConnectionState connectionState)
        {
            BackButton.SetActive(false);
            VRBackButton.SetActive(false);
            BackButton.GetComponentInChildren<Text>().text = "";
            VRBackButton.GetComponentInChildren<Text>().text = "";

            // While not connected, these buttons stay visible but cannot be pressed.
            if (connectionState != ConnectionState.CONNECTED)
            {
                ProfileButton.GetComponent<Button>().interactable = false;
                StagesAndViewpointsButton.GetComponent<Button>().interactable = false;
                ParticipantsButton.GetComponent<Button>().interactable = false;
                CalibrateButton.GetComponent<Button>().interactable = false;
                PerformanceSettingsButton.GetComponent<Button>().interactable = false;
            }
            else
            {
                ProfileButton.GetComponent<Button>().interactable = true;
                StagesAndViewpointsButton.GetComponent<Button>().interactable = true;
                ParticipantsButton.GetComponent<Button>().interactable = true;
                CalibrateButton.GetComponent<Button>().interactable = true;
                PerformanceSettingsButton.GetComponent<Button>().interactable = true;

                if (ClientChooser.isHMD())
                {
                    VRBackButton.SetActive(true);
                    VRBackButton.GetComponentInChildren<Text>().text = "Leave Experience";
                }
                else
                {
                    BackButton.SetActive(true);
                    BackButton.GetComponentInChildren<Text>().text = "Leave Experience";
                }
            }

            // Exactly one of the three buttons, or none, is highlighted, matching the sub-panel
            // state.
            if (uiState == UIState.Participants)
                focusButton(ParticipantsButton);
            else
                unfocusButton(ParticipantsButton);

            if (uiState == UIState.StagesAndViewpoints)
                focusButton(StagesAndViewpointsButton);
            else
                unfocusButton(StagesAndViewpointsButton);

            if (uiState == UIState.HelpVideoChoices)
                focusButton(HelpButton);
            else
                unfocusButton(HelpButton);
        }

        /// <summary>
        /// Needs a TogglableGraphic and a Text in the button's children; the same holds for
        /// unfocusButton.
        /// </summary>
        private void focusButton(GameObject buttonGameObject)
        {
            buttonGameObject.GetComponentInChildren<TogglableGraphic>().Focus();
            buttonGameObject.GetComponentInChildren<Text>().color = Color.white;
        }

        private void unfocusButton(GameObject buttonGameObject)
        {
            buttonGameObject.GetComponentInChildren<TogglableGraphic>().UnFocus();
            buttonGameObject.GetComponentInChildren<Text>().color = darkGray;
        }

        /// <summary>
        /// The panel is activated before the animation so its RectTransform is laid out while it
        /// moves. Any state other than the three listed gives an empty title.
        /// </summary>
        public void OpenContainerPanel()
        {
            ContainerPanel.SetActive(true);

            if (ApplicationUIState.getState() == UIState.StagesAndViewpoints)
                ContainerPanelText.text = "Stages and Viewpoints";
            else if (ApplicationUIState.getState() == UIState.Participants)
                ContainerPanelText.text = "Participants";
            else if (ApplicationUIState.getState() == UIState.HelpVideoChoices)
                ContainerPanelText.text = "Video Help";
            else
                ContainerPanelText.text = "";

            // No completion action: the UI state has already been set by the caller.
            StartCoroutine(animateOpenAndClose(AnimateMenu.MenuToSubMenu, null));
        }

        /// <summary>
        /// Places ContainerPanel flush against EntirePanel's right edge, for example inset 300 with
        /// width 1200 on a head-mounted client.
        /// </summary>
        void updateContainerPlacement()
        {
            if (ClientChooser.isHMD())
            {
                containerWidth = 1200;
            }
            RectTransform containerTransform = ContainerPanel.GetComponent<RectTransform>();
            containerTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, EntirePanel.GetComponent<RectTransform>().rect.width, containerWidth);
        }

        /// <summary>
        /// A coroutine cannot be started on an inactive GameObject, so when this object is hidden
        /// or no animation is wanted, the panel is closed at once.
        /// </summary>
        public void CloseContainerPanel(bool tryToAnimate, GameObject toDeactivate)
        {
            if (tryToAnimate && gameObject.activeSelf)
                StartCoroutine(animateOpenAndClose(AnimateMenu.SubMenuToMenu, () =>
                {
                    deactivateContainerPanel(toDeactivate);
                }));
            else
                deactivateContainerPanel(toDeactivate);
        }
        /// <summary>
        /// The panel is deactivated before the button is repositioned, so
        /// updateMenuAndCloseButtonPosition sees it inactive and puts the button right after the
        /// menu. toDeactivate may be null.
        /// </summary>
        private void deactivateContainerPanel(GameObject toDeactivate)
        {
            ContainerPanel.SetActive(false);
            updateMenuAndCloseButtonPosition();
            if (toDeactivate != null)
                toDeactivate.SetActive(false);
        }

        /// <summary>
        /// With a 400-wide menu and an active 800-wide container, the button sits at 400 + 400 =
        /// 800. Once the container is inactive, it sits at 400.
        /// </summary>
        private void updateMenuAndCloseButtonPosition()
        {
            float entirePanelWidth = EntirePanel.GetComponent<RectTransform>().rect.width;
            RectTransform menuRectTransform = MenuAndCloseButton.GetComponent<RectTransform>();
            float desiredButtonWidth = menuRectTransform.rect.width;

            float desiredDistance;

            if (ContainerPanel.activeSelf) {
                RectTransform containerRectTransform = ContainerPanel.GetComponent<RectTransform>();
                desiredDistance = entirePanelWidth + containerRectTransform.rect.width * 0.5f;
            } else {
                desiredDistance = entirePanelWidth;
            }

            menuRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, desiredDistance, desiredButtonWidth);

            // Head-mounted clients draw the button at double size; its width is left unchanged.
            if (ClientChooser.isHMD())
                menuRectTransform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The static flags are set before the state change so the performance options show without
        /// the explanatory text. The app then returns to Running or Discovery, depending on the
        /// connection.
        /// </summary>
        public void PerformanceSettingsButtonClicked()
        {
            PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.DoNotShowText;

            SceneAnalyzer.showPerformanceOptimizationOptions = true;

            if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
                ApplicationUIState.setUIState(UIState.Running);
            else
                ApplicationUIState.setUIState(UIState.Discovery);
        }

        /// <summary>
        /// Toggle: the first press opens the panel. A second press slides it back and sets
        /// RunningWithMenu only after the slide ends.
        /// </summary>
        public void OpenHelpVideosPanel()
        {
            if (ApplicationUIState.getState() != UIState.HelpVideoChoices)
            {
                ApplicationUIState.setUIState(UIState.HelpVideoChoices);
                focusButton(HelpButton);
            }
            else
            {
                StartCoroutine(animateOpenAndClose(AnimateMenu.SubMenuToMenu, () =>
                {
                    ApplicationUIState.setUIState(UIState.RunningWithMenu);
                }));
            }
        }

        public void OpenStagesAndViewpointsPanel()
        {
            if (ApplicationUIState.getState() != UIState.StagesAndViewpoints)
            {
                ApplicationUIState.setUIState(UIState.StagesAndViewpoints);
                focusButton(StagesAndViewpointsButton);
                // The destinations list is refilled each time the panel opens.
                Calibration.Instance.fillVRDestinationsList(0);
            }
            else
            {
                StartCoroutine(animateOpenAndClose(AnimateMenu.SubMenuToMenu, () =>
                {
                    ApplicationUIState.setUIState(UIState.RunningWithMenu);
                }));
            }
        }

        public void OpenParticipantsPanel()
        {
            if (ApplicationUIState.getState() != UIState.Participants)
            {
                ApplicationUIState.setUIState(UIState.Participants);
                focusButton(ParticipantsButton);
            }
            else
            {
                StartCoroutine(animateOpenAndClose(AnimateMenu.SubMenuToMenu, () =>
                {
                    ApplicationUIState.setUIState(UIState.RunningWithMenu);
                }));
            }
        }

        /// <summary>
        /// Toggle: the way out goes back to the menu state that fits the connection.
        /// </summary>
        public void ShowTutorialView()
        {
            if (ApplicationUIState.getState() != UIState.Tutorial)
            {
                ApplicationUIState.setUIState(UIState.Tutorial);
            }
            else
            {
                if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
                    ApplicationUIState.setUIState(UIState.RunningWithMenu);
                else
                    ApplicationUIState.setUIState(UIState.DiscoveryWithMenu);
            }
        }

        /// <summary>
        /// Head-mounted clients get the in-app video list; other clients open an external help page
        /// in the browser.
        /// </summary>
        public void OpenSupportPage()
        {
            if (ClientChooser.isHMD())
                OpenHelpVideosPanel();
            else
                Application.OpenURL("https://help.example/docs/HTML/ios_app.html");
        }

        public void BackButtonClicked()
        {
            ApplicationUIState.TopLeftButtonExecuteAction();
        }

        /// <summary>
        /// State machine for the menu button. Opening sets the new state first and then slides in.
        /// Closing slides out first and sets the state in the completion action. States not listed
        /// are ignored.
        /// </summary>
        public void MenuAndCloseButtonClicked()
        {
            if (ApplicationUIState.getState() == UIState.Discovery)
            {
                ApplicationUIState.setUIState(UIState.DiscoveryWithMenu);
                StartCoroutine(animateOpenAndClose(AnimateMenu.ClosedToMenu, null));
            }
            else if (ApplicationUIState.getState() == UIState.DiscoveryWithMenu)
            {
                StartCoroutine(animateOpenAndClose(AnimateMenu.MenuToClosed, () => { ApplicationUIState.setUIState(UIState.Discovery); })); 
            }
            else if (ApplicationUIState.getState() == UIState.Running)
            {
                ApplicationUIState.setUIState(UIState.RunningWithMenu);
                StartCoroutine(animateOpenAndClose(AnimateMenu.ClosedToMenu, null));
            }
            else if (ApplicationUIState.getState() == UIState.RunningWithMenu)
            {
                // Head-mounted clients switch state at once, without a sliding animation.
                if (ClientChooser.isHMD())
                {
                    ApplicationUIState.setUIState(UIState.Running); 
                }
                else
                {
                    StartCoroutine(animateOpenAndClose(AnimateMenu.MenuToClosed, () => { ApplicationUIState.setUIState(UIState.Running); }));
                }
            } 
            else if (ApplicationUIState.getState() == UIState.StagesAndViewpoints || ApplicationUIState.getState() == UIState.Participants || ApplicationUIState.getState() == UIState.Tutorial || ApplicationUIState.getState() == UIState.UserProfile || ApplicationUIState.getState() == UIState.HelpVideoChoices || ApplicationUIState.getState() == UIState.PlayVideo)
            {
                // From any sub-panel, tutorial, profile or video state, the sub-panel slides back
                // and the plain menu state is restored.
                StartCoroutine(animateOpenAndClose(AnimateMenu.SubMenuToMenu, () => { ApplicationUIState.setUIState(UIState.RunningWithMenu);}));
            }
        }

        /// <summary>
        /// Puts the menu in its closed layout. On flat clients the panel keeps its width and sits
        /// at minus that width, fully off the left edge. On head-mounted clients it is fixed at
        /// width 300, inset 500.
        /// </summary>
        public void resetMenuPosition()
        {
            RectTransform entirePanelTransform = EntirePanel.GetComponent<RectTransform>();

            float desiredMenuWidth = entirePanelTransform.rect.width;
            float desiredOriginX = -desiredMenuWidth;

            // The whole component is also resized to 800 high, 200 above the parent's bottom edge.
            if (ClientChooser.isHMD())
            {
                desiredMenuWidth = 300.0f;
                desiredOriginX = 500.0f;

                // Move the whole thing down about a bit
                GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 200.0f, 800.0f);
            }

            entirePanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, desiredOriginX, desiredMenuWidth);
            updateMenuAndCloseButtonTo(MenuButtonState.SaysMenu);
            MenuPanel.SetActive(false);
        }

        internal void updateAvatarName(string identifier)
        {
            AvatarNameText.GetComponent<Text>().text = identifier;
        }

        /// <summary>
        /// Exactly one of the two images stays active: MENU shows MenuButtonImage and CLOSE shows
        /// CloseButtonImage.
        /// </summary>
        internal void updateMenuAndCloseButtonTo(MenuButtonState state)
        {
            MenuAndCloseButton.GetComponentInChildren<Text>().text = state == MenuButtonState.SaysMenu ? "MENU" : "CLOSE";
            MenuButtonImage.gameObject.SetActive(state == MenuButtonState.SaysMenu);
            CloseButtonImage.gameObject.SetActive(state == MenuButtonState.SaysClose);
        }




        /// <summary>
        /// These are fields, not locals, so each new animateOpenAndClose resets openStartTime for
        /// any run of it still in progress. closeStartTime is used only by animateClose.
        /// </summary>
        float openStartTime, closeStartTime;
        /// <summary>
        /// Moves one frame per iteration until progress reaches 1. It then sets the exact final
        /// position and invokes action, which may be null. Widths are read again every frame.
        /// </summary>
        private IEnumerator animateOpenAndClose(AnimateMenu animateAction, Action action)
        {
            openStartTime = Time.time;
            while(true)
            {
                float animationDuration;
                if(animateAction == AnimateMenu.ClosedToMenu || animateAction == AnimateMenu.MenuToSubMenu)
                    animationDuration = 0.3f;
                else
                    animationDuration = 0.2f;

                // Linear progress. For example, 0.15 s into a 0.3 s open gives 0.5.
                float animationProgress = (Time.time - openStartTime) / animationDuration; //from 0 to 1
                if(animateAction == AnimateMenu.ClosedToMenu || animateAction == AnimateMenu.MenuToClosed)
                {
                    RectTransform entirePanelTransform = EntirePanel.GetComponent<RectTransform>();
                    float width = entirePanelTransform.rect.width;

                    // With width 400 at progress 0.5, ClosedToMenu puts the panel at -200.
                    // MenuToClosed moves from 0 to -400.
                    if (animationProgress < 1.0f)
                    {
                        float newX = 0.0f;
                        if (animateAction == AnimateMenu.ClosedToMenu)
                            newX = -width * (1.0f - animationProgress);
                        else
                            newX = -width * animationProgress;

                        entirePanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, newX, width);
                        yield return null;
                    }
                    else
                    {
                        // The last frame snaps to 0 (open) or -width (closed) so the result does
                        // not depend on frame timing.
                        float finalX = 0.0f;

                        if (animateAction == AnimateMenu.MenuToClosed)
                            finalX = -width;

                        entirePanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, finalX, width);
                        if (action != null)
                            action();
                        yield break;
                    }
                }
                else
                {
                    RectTransform entirePanelTransform = EntirePanel.GetComponent<RectTransform>();
                    float entirePanelWidth = entirePanelTransform.rect.width;
                    
                    float cameraPanelOriginX = entirePanelTransform.anchoredPosition.x;

                    RectTransform containerTransform = ContainerPanel.GetComponent<RectTransform>();
                    float width = containerTransform.rect.width;

                    // Both targets are shifted by the menu's current rect xMin and anchored x, so
                    // they follow the menu. With a 400-wide menu, an 800-wide container and zero
                    // offsets, the targets are 400 - 400 = 0 and 400. MenuToSubMenu at progress
                    // 0.5 gives 200.
                    float containerWithSubPanelBesideMenuAt = entirePanelWidth - width * 0.5f + entirePanelTransform.rect.xMin + cameraPanelOriginX;
                    float containerWithSubPanelNotBesideMenuAt = entirePanelWidth + entirePanelTransform.rect.xMin + cameraPanelOriginX;

                    if (animationProgress < 1.0f)
                    {
                        float midway = 0.0f;
                        if (animateAction == AnimateMenu.MenuToSubMenu)
                            midway = containerWithSubPanelBesideMenuAt * (1.0f - animationProgress) + containerWithSubPanelNotBesideMenuAt * (animationProgress);
                        else
                            midway = containerWithSubPanelBesideMenuAt * (animationProgress) + containerWithSubPanelNotBesideMenuAt * (1.0f - animationProgress);

                        containerTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, midway, width);
                        // The menu button is moved every frame so it follows the container.
                        updateMenuAndCloseButtonPosition();

                        yield return null;
                    }
                    else
                    {
                        // The end positions are swapped by direction: MenuToSubMenu ends at the
                        // second target and SubMenuToMenu at the first.
                        float final = 0.0f;

                        if (animateAction == AnimateMenu.MenuToSubMenu)
                            final = containerWithSubPanelNotBesideMenuAt;
                        else
                            final = containerWithSubPanelBesideMenuAt;

                        containerTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, final, width);
                        updateMenuAndCloseButtonPosition();

                        if (action != null)
                            action();
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Slides EntirePanel linearly from -width to 0 over one second and ends exactly at 0, with
        /// no completion action.
        /// </summary>
        IEnumerator animateClose()
        {
            closeStartTime = Time.time;
            while (true)
            {
                float animationDuration = 1.0f;
                float animationProgress = (Time.time - closeStartTime) / animationDuration; //from 0 to 1
                RectTransform entirePanelTransform = EntirePanel.GetComponent<RectTransform>();
                float width = entirePanelTransform.rect.width;
                if (animationProgress < 1.0f)
                {
                    float newX = -width * (1.0f - animationProgress);
                    entirePanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, newX, width);
                    yield return null;
                }
                else
                {
                    entirePanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0.0f, width);
                    yield break;
                }
            }
        }

        internal void updateAvatarColor(Color newColor)
        {
            AvatarColorImage.color = newColor;
        }

        /// <summary>
        /// Camera movement stays locked until OnEndDrag, so the two calls must be paired.
        /// </summary>
        public void OnBeginDrag()
        {
            UserInteractionManager.Instance.LockCameraMovement();
        }

        public void OnEndDrag()
        {
            UserInteractionManager.Instance.UnlockCameraMovement();
        }

        public void MeasurementToolButtonClicked()
        {
            // Unless the hand controller is already in measuring mode, the menu state is closed to
            // Running before the tool is toggled.
            if (HandControllerInput.interactionMode != HandControllerInput.InteractionMode.MeasuringTool)
                ApplicationUIState.setUIState(UIState.Running);

            MeasuringToolManager.Instance.toggleEnabled();

            // Needs at least one child with an Image; it shows white while the tool is engaged and
            // clear otherwise.
            Image buttonImage = MeasurementToolButton.transform.GetChild(0).gameObject.GetComponent<Image>();
            if (MeasuringToolManager.Instance.isEngaged())
            {
                buttonImage.color = Color.white;
            }
            else
            {
                buttonImage.color = Color.clear;
            }
        }
    }
}

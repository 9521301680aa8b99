// The start's part for the screens' listeners, as the scene holds them: one table of each control with the handler
// that its click, its change (a toggle's, slider's or dropdown's value, an input field's end of edit) or its event
// trigger's entry calls, for the scene's screens and its prefabs' (whose copies keep them). A control that a field of
// the UI class holds is wired; where none does, the control is a button that the start builds under the handler's
// panel, named after the handler (and its argument, which a lambda gives it). The tutorial slides' two pages, which
// Next and Previous step through, are built first (art blank), and the hub choices, which discovery's settings button
// shows, are built off.
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoVo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZENBEVIO.UI;

public static partial class Program
{
    // A button under the panel, showing through its image, with its label.
    static Button Control(Component panel, string name)
    {
        // Builds a button named after the handler under the given panel. It asks Child for a child
        // with a RectTransform and an Image, then passes that child through Clickable, so the
        // Image becomes the button's target graphic and a Label text is added.
        return Clickable(Child(panel.gameObject, name, typeof(RectTransform), typeof(Image)));
    }

    /// <summary>
    /// Turns any GameObject into a clickable button and returns it. It reuses a Button already on
    /// the object, so calling it again on the same object does not add a second Button; Listen uses
    /// this for rows whose control is a bare GameObject.
    /// </summary>
    static Button Clickable(GameObject control)
    {
        Button button = control.GetComponent<Button>() ?? control.AddComponent<Button>();
        // A target graphic already set on the button is kept. Otherwise the object's Image is
        // used, or a new Image is added, so the button always has a graphic to tint when it is
        // pressed.
        button.targetGraphic = button.targetGraphic ?? control.GetComponent<Image>() ?? control.AddComponent<Image>();
        // The true flag includes inactive children as well as the object itself. Any Text found
        // there, even a hidden one, means no new Label is added.
        if (control.GetComponentInChildren<Text>(true) == null)
        {
            // This is the Text that the headset keypad later finds with GetComponentInChildren and
            // fills with the key's name, so every key built through Control has a label to write
            // to.
            Child(control, "Label", typeof(RectTransform), typeof(Text));
        }
        return button;
    }

    // A toggle under the panel.
    static Toggle ToggleUnder(Component panel, string name)
    {
        // Gives the toggle an Image alongside it. The toggle's graphic and target graphic are left
        // as they are here.
        return Child(panel.gameObject, name, typeof(RectTransform), typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
    }

    // The control's event trigger entry of this type.
    static EventTrigger.Entry On(GameObject control, EventTriggerType type)
    {
        // Only one EventTrigger is kept per object, so the BeginDrag, Drag and EndDrag entries for
        // one object all share it.
        EventTrigger trigger = control.GetComponent<EventTrigger>() ?? control.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        // Each call appends a new entry, even when the trigger already has one of the same type.
        // Calling On twice for PointerDown therefore gives two entries, and both fire on every
        // press.
        trigger.triggers.Add(entry);
        // The entry's callback is still empty at this point. Listen fills it when this entry
        // appears as the control in a row.
        return entry;
    }

    // A click calls the handler bound to its object, as the scene binds it: a prefab's copy calls its own copy.
    static void Listen(object control, Delegate handler)
    {
        // UnityEvent listeners must be UnityAction, which is a different delegate type from Action
        // even though the signature is the same. A parameterless Action is therefore rebound as a
        // UnityAction with the same target and method. A lambda keeps its captured values the same
        // way, because its target object comes along with it. Any other handler type leaves call
        // as null.
        UnityAction call = handler is Action ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), handler.Target, handler.Method) : null;
        // For event-trigger entries, a handler that takes BaseEventData receives the event data
        // directly. A parameterless handler is wrapped so that it ignores the data and runs call.
        Action<BaseEventData> withData = handler as Action<BaseEventData> ?? (data => call());
        // The switch chooses on the control's runtime type. A bare GameObject matches the first
        // case and is made a button; a Button component matches the second.
        switch (control)
        {
            case GameObject go: Clickable(go).onClick.AddListener(call); break;
            case Button button: button.onClick.AddListener(call); break;
            // Toggles, sliders and dropdowns pass their new value to the listener. The lambdas
            // drop that value and call the parameterless handler.
            case Toggle toggle: toggle.onValueChanged.AddListener(on => call()); break;
            case Slider slider: slider.onValueChanged.AddListener(value => call()); break;
            case Dropdown dropdown: dropdown.onValueChanged.AddListener(index => call()); break;
            // onEndEdit fires once, when editing of the field ends, not on every keystroke.
            case InputField field: field.onEndEdit.AddListener(text => call()); break;
            case EventTrigger.Entry entry: entry.callback.AddListener(data => withData(data)); break;
            // A null control matches no case and lands here. For example, a field the UI class
            // leaves unassigned, or GetComponent<Button> finding no Button, throws an
            // ArgumentException naming the handler's method. The exception ends the Listeners
            // loop, so the rows after it are left unwired.
            default: throw new ArgumentException("no control for " + handler.Method.Name);
        }
    }

    /// <summary>
    /// Pre-sets tutorial pages and hides the hub choices, then wires every control row of every UI
    /// type found under the scene roots, the HMD UI and the prefabs.
    /// </summary>
    static void Listeners(ClientChooser chooser, GameObject prefabs)
    {
        // Each T in the scene (the HMD UI's too) and its prefabs, with the rows of its controls.
        GameObject[] roots = scene.Append(chooser.HMDUI).Append(prefabs).Distinct().ToArray();
        // GetComponentsInChildren with true also finds objects that are switched off, such as the
        // hidden hub choices and the options menu. Distinct on the roots above keeps the HMD UI
        // from being visited twice if scene already holds it; a second visit would add every
        // listener again, and each click would then call its handler twice.
        IEnumerable<T> All<T>() where T : Component => roots.SelectMany(go => go.GetComponentsInChildren<T>(true));
        // Flattens each found T's row array into one sequence of control and handler pairs. The
        // Concat chain below is lazy, so a type's rows, and the buttons that Control builds for
        // them, are only created when the wiring loop reaches them.
        IEnumerable<(object, Delegate)> Each<T>(Func<T, (object, Delegate)[]> rows) where T : Component => All<T>().SelectMany(rows);

        foreach (MarketingUIActions marketing in All<MarketingUIActions>())
        {
            // Gives each tutorial slides object exactly two pages, taken from its children Page1
            // and Page2, in that order. This happens before the row chain is enumerated.
            marketing.Pages = new[] { Wired<PageAspectRatio>(marketing.gameObject, "Page1"), Wired<PageAspectRatio>(marketing.gameObject, "Page2") };
        }
        // The hub choices and their indicators are off until discovery's settings button shows them.
        foreach (DiscoveryUI discovery in All<DiscoveryUI>())
        {
            // The panel and its three indicators are switched off before any buttons are added
            // under the panel. Children built under a hidden parent stay hidden with it.
            foreach (GameObject hubChoice in new[] { discovery.HubChoicesPanel, discovery.HubChoiceProdIndicator, discovery.HubChoiceDevIndicator, discovery.HubChoiceLabIndicator })
            {
                hubChoice.SetActive(false);
            }
        }
        // Each row pairs one control with the handler its event should call. Where a row uses
        // Control, the button is created while the row is built. Where a row uses a field, the
        // control must already exist, or Listen throws.
        foreach ((object control, Delegate handler) in Each<YesNoDialog>(d => new (object, Delegate)[] { (d.YesButton, d.OnYesButtonClicked), (d.NoButton, d.OnNoButtonClicked) })
            .Concat(Each<OKDialog>(d => new (object, Delegate)[] { (d.OKButton, d.OnOKButtonClicked) }))
            .Concat(Each<TwoButtonDialog>(d => new (object, Delegate)[] { (Control(d, "FirstButton"), d.OnFirstButtonClicked), (d.SecondButton, d.OnSecondButtonClicked) }))
            .Concat(Each<SixButtonDialog>(d => new (object, Delegate)[] { (Control(d, "FirstButton"), d.OnFirstButtonClicked), (Control(d, "SecondButton"), d.OnSecondButtonClicked),
                (Control(d, "ThirdButton"), d.OnThirdButtonClicked), (Control(d, "FourthButton"), d.OnFourthButtonClicked), (Control(d, "FifthButton"), d.OnFifthButtonClicked),
                (Control(d, "SixthButton"), d.OnSixthButtonClicked) }))
            .Concat(Each<MarketingUIActions>(m => new (object, Delegate)[] { (Control(m, "NextSlideButton"), m.NextSlide), (Control(m, "PreviousSlideButton"), m.PreviousSlide),
                (Control(m, "SkipButton"), m.SkipButtonClicked) }))
            .Concat(Each<TutorialUIActions>(t => new (object, Delegate)[] { (t.SkipButton, t.SkipButtonClicked) }))
            .Concat(Each<NewTutorialUIActions>(t => new (object, Delegate)[] { (t.SkipButton, t.SkipButtonClicked) }))
            .Concat(Each<ClientChooserPanel>(c => new (object, Delegate)[] { (Control(c, "EmailButton"), c.EmailButtonClicked) }))
            .Concat(Each<DeviceSelectionPage>(p => new (object, Delegate)[] { (Control(p, "Normal3DClientModeButton"), p.Normal3DClientModeClicked),
                (Control(p, "VRClientModeButton"), p.VRClientModeClicked) }))
            .Concat(Each<VRConnectionSuccessPage>(p => new (object, Delegate)[] { (Control(p, "ContinueButton"), p.ContinueButtonClicked) }))
            .Concat(Each<VRConnectionFailedPage>(p => new (object, Delegate)[] { (Control(p, "CloseButton"), p.CloseButtonClicked) }))
            .Concat(Each<DiscoveryUI>(u => new (object, Delegate)[] { (Control(u.HubChoicesPanel.transform, "ProdServerButton"), u.ProdServerButtonClicked),
                (Control(u.HubChoicesPanel.transform, "DevServerButton"), u.DevServerButtonClicked), (Control(u.HubChoicesPanel.transform, "LabServerButton"), u.LabServerButtonClicked),
                (Control(u, "SkipDiscoveryButton"), u.SkipDiscoveryButtonClicked), (Control(u, "EmailButton"), u.EmailButtonClicked),
                (Control(u, "SettingsButton"), u.settingsButtonClicked) }))
            .Concat(Each<ExperienceCodeUIActions>(e => new (object, Delegate)[] { (e.experienceCodeBox, e.ExperienceCodeBoxOnEndEdit),
                (On(e.experienceCodeBox.gameObject, EventTriggerType.PointerDown), e.OnExperienceCodePointerDown),
                (On(e.experienceCodeBox.gameObject, EventTriggerType.PointerUp), e.OnExperienceCodePointerUp), (e.PasteButton, e.PasteButtonClicked),
                (e.JoinButton, e.JoinButtonClicked), (Control(e, "QRCodeButton"), e.QRCodeButtonClicked), (Control(e, "PublicButton"), e.PublicButtonClicked),
                (Control(e, "EmailButton"), e.EmailButtonClicked) }))
            .Concat(Each<QRCodeUIActions>(q => new (object, Delegate)[] { (Control(q, "ExperienceCodeButton"), q.ExperienceCodeButtonClicked),
                (Control(q, "PublicButton"), q.PublicButtonClicked), (Control(q, "EmailButton"), q.EmailButtonClicked) }))
            .Concat(Each<UserProfileUI>(p => new (object, Delegate)[] { (p.NameField, p.handleNameChanged), (p.PhysicalLocationDropdown, p.handlePhysicalLocationDropdownChange),
                (Control(p, "ConfirmButton"), p.confirmButtonClicked), (Control(p, "CancelButton"), p.cancelButtonClicked) }))
            .Concat(Each<PublicExperienceUI>(e => new (object, Delegate)[] { (e.gameObject, e.OnClick) }))
            .Concat(Each<ParticipantButton>(b => new (object, Delegate)[] { (b.IceCreamImage.GetComponent<Button>(), b.DoCallback), (b.MuteButton, b.MuteClicked),
                (b.ReportImage.gameObject, b.ReportUserClicked) }))
            .Concat(Each<ParticipantsUIActions>(p => new (object, Delegate)[] { (p.MuteImage.gameObject, p.MuteAllClicked) }))
            .Concat(Each<ColorButton>(c => new (object, Delegate)[] { (c.GetComponent<Button>(), c.OnButtonClicked) }))
            .Concat(Each<SideBarUIActions>(s => new (object, Delegate)[] { (s.ProfileButton, s.OpenProfile), (s.StagesAndViewpointsButton, s.OpenStagesAndViewpointsPanel),
                (s.ParticipantsButton, s.OpenParticipantsPanel), (s.MeasurementToolButton, s.MeasurementToolButtonClicked), (s.TutorialButton, s.ShowTutorialView),
                (s.HelpButton, s.OpenSupportPage), (s.CalibrateButton, s.CalibrateButtonClicked), (s.PerformanceSettingsButton, s.PerformanceSettingsButtonClicked),
                (s.BackButton, s.BackButtonClicked), (s.VRBackButton, s.BackButtonClicked), (s.MenuAndCloseButton, s.MenuAndCloseButtonClicked),
                (On(s.MenuPanel, EventTriggerType.BeginDrag), s.OnBeginDrag), (On(s.MenuPanel, EventTriggerType.EndDrag), s.OnEndDrag) }))
            .Concat(Each<TitleBarUIActions>(t => new (object, Delegate)[] { (t.BackButton, t.ReconnectButtonClicked), (t.VRBackButton, t.ReconnectButtonClicked),
                (t.MenuButton, t.ToggleOptionsMenu), (Control(t, "ConnectionIconButton"), t.ConnectionIconClicked) }))
            .Concat(Each<OptionsMenuUIActions>(o => new (object, Delegate)[] { (o.AvatarColorButton, o.OpenProfile), (Control(o, "IncreaseHeightButton"), o.IncreaseHeight),
                (Control(o, "DecreaseHeightButton"), o.DecreaseHeight), (o.ReCalibrationButton, o.ChangeCalibrationMethodClicked), (o.TutorialButton, o.ShowTutorialView),
                (o.HelpAndSupportButton, o.OpenSupportPage), (Control(o, "AvatarNameButton"), o.AvatarNameButtonClicked),
                (o.AvatarNameInputField, o.AvatarNameInputFieldChanged), (o.SettingsMenuItem, o.SettingsButtonClicked), (o.TransparentWorldToggle, o.TransparentWorldToggleClicked),
                (o.WorldTransparencySlider, o.TransparentWorldSliderChanged), (ToggleUnder(o, "BubbleMaskToggle"), o.BubbleMaskToggleClicked),
                (ToggleUnder(o.MemoryUsagePanel.transform, "MemoryUsageToggle"), o.MemoryUsageToggleClicked), (o.DragWorldButton, o.DragWorldButtonClicked),
                (o.RedoFloorButton, o.RedoFloorButtonClicked), (o.OverrideFloorButton, o.OverrideFloorButtonClicked), (o.OverrideHeightToggleButton, o.OverrideHeightToggleClicked),
                (o.OverrideHeightInputField, o.OverrideHeightInputFieldChanged), (o.QualityDropdown, o.QualityDropdownChanged),
                (o.PerformanceOptionsButton, o.PerformanceOptionsButtonClicked), (Control(o, "SendLogButton"), o.SendLog) }))
            // The phone's options menu has the measuring tool, which closes that menu.
            .Concat(Each<MobileUIRootActions>(m => new (object, Delegate)[] { (Control(m.TitleBarUI.OptionsMenuUI, "MeasuringToolButton"),
                m.TitleBarUI.OptionsMenuUI.MeasuringToolButtonClicked) }))
            .Concat(Each<PerformanceOptionsUI>(p => new (object, Delegate)[] { (p.SuggestionsButton, p.TogglePerformanceOptionsClicked), (p.zenbevioCloseButton, p.DismissPerformanceOptions),
                (p.zenbevioEditSettingsButton, p.EditSettingsClicked), (Control(p, "ClearDismissalButton"), p.ClearDismissalOfPerformanceOptions),
                (Control(p, "Resolution1080pButton"), p.Resolution1080pClicked), (Control(p, "Resolution720pButton"), p.Resolution720pClicked),
                (Control(p, "QualityMediumButton"), p.QualityMediumClicked), (Control(p, "QualityLowButton"), p.QualityLowClicked), (Control(p, "ICEscapesButton"), p.ICEscapesButtonClicked),
                (Control(p, "SpacingButton"), p.SpacingButtonClicked), (Control(p, "FavorReflectionsButton"), p.FavorReflectionsButtonClicked),
                (Control(p, "ViewDistanceButton"), p.ViewDistanceClicked), (Control(p, "DisableInteractivityButton"), p.DisableInteractivityClicked),
                (Control(p, "TurnOffAutoLightsForRevealButton"), p.TurnOffAutoLightsForRevealClicked), (Control(p, "TurnOnClassicButton"), p.TurnOnClassicClicked),
                (Control(p, "TurnReflectionsOffButton"), p.TurnReflectionsOffClicked), (Control(p, "Legacy3DButton"), p.Legacy3DClicked),
                (Control(p, "RecommendedSpecsButton"), p.RecommendedSpecsClicked) }))
            .Concat(Each<PerformancePresetsUI>(s =>
            {
                // The presets' handlers belong to the nearest PerformanceOptionsUI above them. A
                // presets panel with no such parent would leave p null, and building its rows
                // would then fail.
                PerformanceOptionsUI p = s.GetComponentInParent<PerformanceOptionsUI>();
                // The Don't Show Again toggle and the four mode buttons all call the parent's
                // methods, not methods on the presets panel itself.
                return new (object, Delegate)[] { (s.DontShowAgainToggle, p.ToggleDontShowAgainToggle), (s.PerformanceButton, (Action)p.PerformanceModeClicked),
                    (s.BalancedButton, p.BalancedModeClicked), (s.VisualsButton, p.VisualsModeClicked), (s.CustomButton, p.CustomModeClicked) };
            }))
            // The field of view's wedges take a drag as the sliders do.
            .Concat(Each<CameraControlUIActions>(c =>
            {
                // The field of view gets its own panel. That panel's single EventTrigger carries
                // the begin-drag, drag and end-drag entries.
                GameObject fov = Panel(c.gameObject, "FieldOfView");
                // Every entry below comes from On. Listen hands each drag's event data straight to
                // its handler if the handler accepts BaseEventData; otherwise the handler is
                // called without the data.
                return new (object, Delegate)[] {
                    (c.DOFButtonToggle.gameObject, c.DepthOfFieldToggleClicked), (Control(c, "DefaultFieldOfViewButton"), c.DefaultFieldOfViewClicked),
                    (On(fov, EventTriggerType.BeginDrag), c.OnDragStartFieldOfView), (On(fov, EventTriggerType.Drag), c.OnDragFieldOfView), (On(fov, EventTriggerType.EndDrag), c.OnDragEndFieldOfView),
                    (On(c.FocalPlaneSlider, EventTriggerType.BeginDrag), c.OnDragStartFocalPlane), (On(c.FocalPlaneSlider, EventTriggerType.Drag), c.OnDragFocalPlane),
                    (On(c.FocalPlaneSlider, EventTriggerType.EndDrag), c.OnDragEndFocalPlane), (On(c.ShallowDeepSlider, EventTriggerType.BeginDrag), c.OnDragStartShallowDeep),
                    (On(c.ShallowDeepSlider, EventTriggerType.Drag), c.OnDragShallowDeep), (On(c.ShallowDeepSlider, EventTriggerType.EndDrag), c.OnDragEndShallowDeep) };
            }))
            .Concat(Each<FloatingHUDUIActions>(f => new (object, Delegate)[] { (Control(f, "LevelButton"), f.LevelButtonClicked), (Control(f, "RotateButton"), f.RotateButtonClicked),
                (On(f.gameObject, EventTriggerType.PointerEnter), f.MouseEntered), (On(f.gameObject, EventTriggerType.PointerExit), f.MouseExited) }))
            .Concat(Each<ToolsMenuUIActions>(t => new (object, Delegate)[] { (t.ToolsButton, t.clickToolsButton), (On(t.ToolsButton, EventTriggerType.PointerEnter), t.toolsButtonEntered),
                (On(t.ToolsButton, EventTriggerType.PointerExit), t.toolsButtonExited), (On(t.MeasurementToolButton, EventTriggerType.PointerEnter), t.measurementToolEntered),
                (On(t.MeasurementToolButton, EventTriggerType.PointerExit), t.measurementToolExited), (t.MeasurementToolButton, t.clickMeasureToolButton) }))
            .Concat(Each<PlaybackControlUIActions>(p => new (object, Delegate)[] { (p.SkipBackButton, p.PreviousButtonClicked), (p.PlayButton, p.PlayButtonClicked),
                (p.PauseButton, p.PauseButtonClicked), (p.SkipForwardButton, p.NextButtonClicked), (p.StopButton, p.StopButtonClicked), (p.AudioButton, p.AudioButtonClicked) }))
            .Concat(Each<DesktopUI>(d => new (object, Delegate)[] { (Control(d, "CloseButton"), d.OnCloseClicked), (d.MaximizeButton, d.OnMaximizeClicked),
                (Control(d, "MinimizeButton"), d.OnMinimizeClicked), (d.MenusUI.LargePanelMoreButton, d.OnLargeMenuMoreButtonClicked),
                (d.MenusUI.SmallPanelMoreButton, d.OnSmallMenuMoreButtonClicked), (Control(d.MenusUI.FilterWarning.transform, "CloseCameraFilterWarningButton"), d.CloseCameraFilterWarning),
                (Control(d, "OpenMenuButton"), d.OpenMenuButtonClicked), (On(d.MenusUI.MenuPanel, EventTriggerType.BeginDrag), d.OnBeginDrag),
                (On(d.MenusUI.MenuPanel, EventTriggerType.EndDrag), d.OnEndDrag) }))
            .Concat(Each<HMDUIManager>(h => new (object, Delegate)[] {
                (Control(h.MenuRoot.transform, "CalibrateToFixedLocationsButton"), h.CalibrateToFixedLocationsButtonClicked),
                (h.UseAdvancedCalibrationButton, h.UseAdvancedCalibrationButtonClicked), (h.UseExistingSimpleCalibrationButton, h.UseExistingSimpleCalibrationButtonClicked),
                (h.RedoExistingSimpleCalibrationButton, h.RedoExistingSimpleCalibrationButtonClicked), (h.SimpleCalibrationButton, h.SimpleCalibrationButtonClicked),
                (Control(h.MenuRoot.transform, "SkipCalibrationButton"), h.SkipCalibration), (h.DeleteStageAnchorsButton, h.DeleteStageAnchorsButtonClicked),
                (h.DeleteFixedAnchorsButton, h.DeleteFixedAnchorsButtonClicked), (h.DeleteAllAnchorsButton, h.DeleteAllButtonClicked), (h.StagesAndViewpointsButton, h.StagesButtonClicked),
                (h.ReconnectButton, h.ReconnectButtonClicked), (Control(h.MenuRoot.transform, "MeasuringToolButton"), h.MeasuringToolButtonClicked), (h.LoadFileButton, h.LoadFileButtonClicked),
                (h.CalibrateMenuButton, h.CalibrateMenuButtonClicked), (h.DiscoveryUI.UseIPButton, h.ConnectWithIPInProperties) }))
            .Concat(Each<PlayVideoCanvasUI>(v => new (object, Delegate)[] { (Control(v, "VideoButton"), v.clickVideo), (Control(v, "BackButton"), v.BackButtonClicked) }))
            .Concat(Each<SimpleCalibrationUI>(s => new (object, Delegate)[] { (Control(s.Step1.transform, "Step1Button"), s.Step1ButtonClicked),
                (Control(s.Step2.transform, "Step2Button"), s.Step2ButtonClicked) }))
            .Concat(Each<CalibrationUIActions>(c => new (object, Delegate)[] { (Control(c, "CalibrationInfoStartButton"), c.CalibrationInfoStartButtonClicked) }))
            .Concat(Each<BaseBarUIActions>(b => new (object, Delegate)[] { (b.transform.Find("StagesButton").gameObject, b.StagesButtonClicked),
                (b.transform.Find("UsersButton").gameObject, b.UsersButtonClicked) }))
            .Concat(Each<VirtualNavigationUIActions>(v => new (object, Delegate)[] { (v.onButton, v.ShowJoysticks), (v.offButton, v.HideJoysticks),
                (v.navigationStyleToggleButton, v.ToggleNavigationStyle) }))
            .Concat(Each<DragNavigationController>(d => new (object, Delegate)[] { (On(d.gameObject, EventTriggerType.PointerDown), d.OnPointerDown),
                (On(d.gameObject, EventTriggerType.Drag), d.OnDrag), (On(d.gameObject, EventTriggerType.PointerUp), d.OnPointerUp) }))
            // The compositing camera's adjustment: a move by the move amount along each of its six directions (the camera's and
            // the world's), a step by the turn amount up and down of each angle and of the field of view, and Finish.
            .Concat(Each<MagicCamTriangulationCalibrator>(m =>
            {
                // All adjustment buttons are built under the adjustment canvas, not under the
                // calibrator object itself.
                Transform canvas = m.adjustmentCanvas.transform;
                var rows = new List<(object, Delegate)>();
                // A button's position in this array is the number its lambda passes: Forward
                // passes 0, Back 1, and so on up to Down, which passes 5.
                string[] directions = { "Forward", "Back", "Left", "Right", "Up", "Down" };
                for (int i = 0; i < directions.Length; i++)
                {
                    // A for loop has a single variable shared by all its iterations. Without this
                    // copy, every lambda would see i's final value of 6 when clicked. With it,
                    // MoveLeftButton passes 2.
                    int direction = i;
                    // Two buttons are added for each direction, for example MoveForwardButton and
                    // MoveWorldForwardButton, giving twelve in all. The Action cast lets Listen's
                    // Action test succeed so the lambda can be rebound as a UnityAction.
                    rows.Add((Control(canvas, "Move" + directions[i] + "Button"), (Action)(() => m.AdjustCameraMove(direction))));
                    rows.Add((Control(canvas, "MoveWorld" + directions[i] + "Button"), (Action)(() => m.AdjustCameraMoveWorld(direction))));
                }
                // Each angle, and the field of view, is paired with its adjusting method. A
                // foreach variable is new on every pass, so these lambdas need no copy.
                foreach ((string name, Action<int> adjust) in new (string, Action<int>)[] { ("Pitch", m.AdjustCameraPitch), ("Yaw", m.AdjustCameraYaw),
                    ("Roll", m.AdjustCameraRoll), ("Fov", m.AdjustCameraFov) })
                {
                    // The plus button passes 1 and the minus button passes -1. For example,
                    // PitchPlusButton calls AdjustCameraPitch(1). Four names with two buttons each
                    // give eight buttons, plus the twelve move buttons and Finish, 21 rows in
                    // total.
                    rows.Add((Control(canvas, name + "PlusButton"), (Action)(() => adjust(1))));
                    rows.Add((Control(canvas, name + "MinusButton"), (Action)(() => adjust(-1))));
                }
                rows.Add((Control(canvas, "FinishButton"), m.FinishCameraAdjustingState));
                // ToArray produces the row array that Each's function must return.
                return rows.ToArray();
            }))
            .Concat(Each<GoToSpaceUIActions>(g => new (object, Delegate)[] { (Control(g, "ReadyButton"), g.ReadyButtonClicked) }))
            .Concat(Each<HandleVRInteraction>(a => new (object, Delegate)[] { (Control(a, "ConnectButton"), a.ConnectButtonClicked) })))
        {
            // Building controls and wiring them are interleaved, because the enumeration above
            // runs row by row. The first control that Listen rejects throws and stops the wiring
            // of every row after it.
            Listen(control, handler);
        }
    }
}

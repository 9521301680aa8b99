// The start's scene objects of the client types beyond the desktop and the VR rigs (ClientChooser.setupClient switches
// them): the compositing machine's planes and cameras, the OptiTrack Rift's avatar and streaming clients, the mixed
// reality camera, the Android canvas and Tango camera, and, for a phone (IOS, ANDROID_AR), the mobile UI and
// ANDROID_AR's AR camera.
// What ClientChooser.Awake finds by name is in the scene before it; what setupClient turns on stays off until then.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;
using ZENBEVIO.UI;

public static partial class Program
{
    // A scene component whose object fields the scene fills: a plane (with its renderer) for each GameObject, a camera for
    // each Camera, under it, where the caller has not set one.
    static T Fitted<T>(T component) where T : Component
    {
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (field.GetValue(component) != null)
            {
                continue;
            }
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(component, Child(component.gameObject, field.Name, typeof(MeshRenderer)));
            }
            else if (field.FieldType == typeof(Camera))
            {
                field.SetValue(component, Child(component.gameObject, field.Name, typeof(Camera)).GetComponent<Camera>());
            }
        }
        return component;
    }

    // The client type on the command line, else in properties.txt, as SettingsManager reads them; a value that is no client
    // type leaves it to SettingsManager.
    static ClientChooser.ClientType ClientMode()
    {
        ClientChooser.ClientType mode = Settings.clientMode;
        SettingsManager.ReadDictionaryFromPropertiesFile("properties.txt").TryGetValue("clientMode", out string written);
        string[] args = Environment.GetCommandLineArgs();
        int at = Array.IndexOf(args, "-clientMode");
        foreach (string value in new[] { written, at > 0 && at + 1 < args.Length ? args[at + 1] : null })
        {
            if (Enum.TryParse(value, out ClientChooser.ClientType named))
            {
                mode = named;
            }
        }
        return mode;
    }

    static void ClientTypes(ClientChooser chooser, UserInteractionManager interaction, DesktopUI desktopUI, GameObject prefabs)
    {
        Camera camera = Found<MoveCamera>().GetComponent<Camera>();
        // A manufacturing label stands this far (m) in front of the camera.
        interaction.ManufacturingLabelDistance = 1.5f;

        // A direct start stays in state Initial: the start-up panels are off until ApplicationUIState shows them.
        foreach (Component panel in new Component[] { desktopUI.DiscoveryUI, desktopUI.ProfileUI, desktopUI.IxvoVoTitleBar, desktopUI.EnterExperienceCodeUI,
            desktopUI.SideBarUI, desktopUI.TutorialUI, desktopUI.MarketingUI, desktopUI.StagesAndViewpointsUI, desktopUI.ParticipantsUI })
        {
            panel.gameObject.SetActive(false);
        }
        foreach (GameObject panel in new[] { desktopUI.ClientChoicePanel, desktopUI.CenterPanel, desktopUI.WatermarkPanel, desktopUI.ModalPanel })
        {
            panel.SetActive(false);
        }
        // So too the headset's panels and dialogs (each dialog in its menu); its menu root stays on (a direct headset leaves Initial
        // through its Skip) until the first state change hides it.
        HMDUIManager hmdUI = chooser.HMDUI.GetComponent<HMDUIManager>();
        foreach (Component panel in new Component[] { hmdUI.SideBarUI, hmdUI.StagesUIRoot, hmdUI.TutorialImage, hmdUI.DiscoveryUI, hmdUI.TitleBar, hmdUI.TitleBarMenuButton,
            hmdUI.PlayVideoCanvasUI, hmdUI.HelpVideosUI, hmdUI.ProfileUI, hmdUI.ParticipantsUI, hmdUI.MarketingUI, hmdUI.OKDialog.transform.parent, hmdUI.YesNoDialog.transform.parent,
            hmdUI.TwoButtonDialog.transform.parent, hmdUI.ThreeButtonDialog.transform.parent, hmdUI.SixButtonDialog.transform.parent, hmdUI.PerformanceOptionsUI })
        {
            panel.gameObject.SetActive(false);
        }
        foreach (GameObject panel in new[] { hmdUI.CenterPanel, hmdUI.BackgroundRoot, hmdUI.CalibrationRoot, hmdUI.FilesUIRoot, hmdUI.ButtonGrid, hmdUI.EnterCodeUI })
        {
            panel.SetActive(false);
        }

        // Compositing: the plane that shows the webcam or backplate, the green screen's subtraction, the camera's
        // triangulation calibrator with its adjustment canvas (off until its adjusting state; the fields of the amounts to
        // move and turn by and the unit dropdown, whose buttons Listeners.cs builds), and the 2D visualizer with its camera.
        SettingsManager settings = Found<SettingsManager>();
        settings.compositing = Root("Compositing");
        SubtractionManager subtraction = Child(settings.compositing, "SubtractionManager", typeof(SubtractionManager)).GetComponent<SubtractionManager>();
        subtraction.mainCamera = camera;
        Fitted(subtraction);
        subtraction.compositingPlane.AddComponent<CompositingPlane>();
        subtraction.subtractionForegroundPlane.AddComponent<SubtractionForegroundPlane>();
        MagicCamTriangulationCalibrator calibrator = Child(settings.compositing, "MagicCamTriangulationCalibrator", typeof(MagicCamTriangulationCalibrator)).GetComponent<MagicCamTriangulationCalibrator>();
        calibrator.compositingPlane = subtraction.compositingPlane;
        calibrator.adjustmentCanvas = Panel(calibrator.gameObject, "adjustmentCanvas");
        calibrator.moveAmountInputField = Child(calibrator.adjustmentCanvas, "MoveAmountInputField", typeof(RectTransform), typeof(Image), typeof(InputField)).GetComponent<InputField>();
        calibrator.rotateAmountInputField = Child(calibrator.adjustmentCanvas, "RotateAmountInputField", typeof(RectTransform), typeof(Image), typeof(InputField)).GetComponent<InputField>();
        calibrator.moveUnitDropDown = Child(calibrator.adjustmentCanvas, "MoveUnitDropDown", typeof(RectTransform), typeof(Image), typeof(Dropdown)).GetComponent<Dropdown>();
        calibrator.moveUnitDropDown.AddOptions(new List<string> { "Meters", "Inches", "Feet" });
        calibrator.adjustmentCanvas.SetActive(false);
        Fitted(calibrator);
        calibrator.helpText.AddComponent<Text>();
        settings.visualizer = Child(settings.compositing, "Visualizer", typeof(Visualizer));
        settings.visualizer2DCamera = Child(settings.compositing, "Visualizer2DCamera", typeof(Camera));

        // The OptiTrack Rift: the avatar with its hands under the Oculus rig, the self streaming client, off until the Rift
        // uses it, and the streaming client prefab that holds each skeleton player's avatar.
        chooser.riftAvatar = Child(chooser.riftCamParent, "RiftAvatar");
        Child(chooser.riftAvatar, "hand_left");
        Child(chooser.riftAvatar, "hand_right");
        OptiTrackManager optiTrack = Found<OptiTrackManager>();
        optiTrack.SelfStreamingClient = Child(optiTrack.gameObject, "SelfStreamingClient", typeof(OptitrackStreamingClient)).GetComponent<OptitrackStreamingClient>();
        optiTrack.SelfStreamingClient.gameObject.SetActive(false);
        optiTrack.FlurryClientPrefab = Child(prefabs, "FlurryClient", typeof(OptitrackToFlurryStreamingClient)).GetComponent<OptitrackToFlurryStreamingClient>();
        optiTrack.FlurryClientPrefab.AvatarAttachPoint = Child(optiTrack.FlurryClientPrefab.gameObject, "AvatarAttachPoint").transform;

        // Windows Mixed Reality's camera in its parent.
        Child(Root("MixedRealityCameraParent"), "MixedRealityCamera", typeof(Camera)).tag = "MainCamera";

        // Android: the canvas with the address and height fields, and Tango's camera.
        HandleVRInteraction android = Wired<HandleVRInteraction>(null, "AndroidUICanvas");
        android.gameObject.AddComponent<Canvas>();
        android.gameObject.AddComponent<CanvasScaler>();
        android.IPAddressInputFieldTextItem.gameObject.AddComponent<Text>();
        android.HeightInputFieldTextItem.gameObject.AddComponent<Text>();
        Child(Root("Tango Root"), "Tango Camera", typeof(Camera)).tag = "MainCamera";

        ClientChooser.ClientType mode = ClientMode();
        if (mode == ClientChooser.ClientType.IOS || mode == ClientChooser.ClientType.ANDROID_AR)
        {
            // The AR camera (ANDROID_AR's) or the desktop camera (IOS's) draws the world see-through on the camera feed.
            GameObject phoneCamera = camera.gameObject;
            if (mode == ClientChooser.ClientType.ANDROID_AR)
            {
                phoneCamera = Child(Root("ARCore Device"), "First Person Camera", typeof(Camera));
                phoneCamera.tag = "MainCamera";
            }
            phoneCamera.AddComponent<SemiTransparentPass>().CompositeQuadPrefab = Child(prefabs, "CompositeQuad", typeof(MeshRenderer));
            // The AR view's masks, which the mobile UI finds by name.
            Root("DepthMaskingPlane");
            Root("MaskingPointCloud");
            MobileUIRootActions mobile = Wired<MobileUIRootActions>(null, "MobileUIRoot");
            mobile.gameObject.AddComponent<Canvas>();
            mobile.gameObject.AddComponent<CanvasScaler>();
            // The base bar's two buttons light up through their graphic; the stages list has its scroll, the navigation panel
            // its two joysticks.
            foreach (FieldInfo field in typeof(BaseBarUIActions).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SerializeField), true)))
            {
                Component wired = Wired(mobile.BaseBarUI.gameObject, field.Name, field.FieldType);
                field.SetValue(mobile.BaseBarUI, wired);
                if (wired is Button)
                {
                    wired.gameObject.AddComponent<Image>();
                    wired.gameObject.AddComponent<TogglableGraphic>();
                }
            }
            Panel(Panel(mobile.StagesUI.gameObject, "Stages Scroll"), "Stages Scroll Content");
            // Its participants list's rows are the desktop's; its tools menu's measuring tool shows its state through its icon.
            mobile.ParticipantsUI.ButtonPrefab = desktopUI.ParticipantsUI.ButtonPrefab;
            Child(mobile.ToolsMenuUI.MeasurementToolButton, "Icon", typeof(RectTransform), typeof(Image)).transform.SetAsFirstSibling();
            Wired<TranslationJoystick>(mobile.VirtualNavigationUI.gameObject, "TranslationJoystick");
            Wired<RotationJoystick>(mobile.VirtualNavigationUI.gameObject, "RotationJoystick");
            Found<Calibration>().scanEnvPanel = mobile.ScanEnvironmentUI.gameObject;
            // Its dialogs and panels are off until MobileUIRootActions' state code shows them, its options menu until the title bar opens it.
            foreach (Component panel in new Component[] { mobile.YesNoDialog, mobile.ThreeButtonDialog, mobile.SixButtonDialog, mobile.ToolsMenuUI,
                mobile.VirtualNavigationUI, mobile.PerformanceOptionsUI, mobile.SwitchViewsDialog.transform, mobile.TitleBarUI.OptionsMenuUI })
            {
                panel.gameObject.SetActive(false);
            }
        }

        // ClientChooser stays the last to wake, so that it finds what it looks up by name.
        scene.Remove(chooser.gameObject);
        scene.Add(chooser.gameObject);
    }
}

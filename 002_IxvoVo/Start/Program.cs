// The viewer's start: the engine's part of launching the viewer and no more. It builds the root objects that the
// viewer's scene holds (the managers with their Instance, the main camera, the event system, the desktop UI's
// frame), wakes them as a scene load would, and runs the engine stand-in's frame loop until Application.Quit.
// The command line reaches SettingsManager through Environment.GetCommandLineArgs():
//   -direct true -ip 127.0.0.1 -port <port>   connects straight to the design application.
//   -clientMode <ClientChooser.ClientType>     starts that client type (STEAMVR, OCULUS_RIFT: on the rigs that VRRig
//                                              builds; the others on what ClientTypes.cs builds).
// Without -direct, properties.txt in the working directory names the client mode and the hub (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxvoVo;
using IxvoVo.Multiplayer;
using IxvoVo.Tweakers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using ZENBEVIO.UI;

public static partial class Program
{
    static List<GameObject> scene;

    static GameObject Root(string name, params Type[] components)
    {
        GameObject go = Child(null, name, components);
        scene.Add(go);
        return go;
    }

    // Created inactive so that Awake runs once the scene's references are set, as when a scene loads.
    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, false);
            go.SetActive(true);
        }
        foreach (Type type in components)
        {
            Serialized(go.AddComponent(type));
        }
        return go;
    }

    // A scene load leaves no serialized array, list or string null: an empty one stands where the scene holds none.
    static void Serialized(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (field.GetValue(component) != null || !(field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
            {
                continue;
            }
            Type type = field.FieldType;
            if (type.IsArray)
            {
                field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
            }
            else if (type == typeof(string) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                field.SetValue(component, type == typeof(string) ? "" : Activator.CreateInstance(type));
            }
        }
    }

    static GameObject Panel(GameObject parent, string name)
    {
        return Child(parent, name, typeof(RectTransform));
    }

    // A UI prefab with every reference set: a labelled image for each GameObject or RectTransform, a child holding
    // the component for each other component, the viewer's own panels wired in turn.
    static T Wired<T>(GameObject parent, string name) where T : Component
    {
        return (T)Wired(parent, name, typeof(T));
    }

    static Component Wired(GameObject parent, string name, Type type)
    {
        Component ui = (parent == null ? Root(name, typeof(RectTransform), type) : Child(parent, name, typeof(RectTransform), type)).GetComponent(type);
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type fieldType = field.FieldType;
            if (field.GetValue(ui) != null || !(fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType)))
            {
                continue;
            }
            if (fieldType == typeof(GameObject) || fieldType == typeof(RectTransform))
            {
                GameObject go = Child(ui.gameObject, field.Name, typeof(RectTransform), typeof(Image));
                Child(go, "Label", typeof(RectTransform), typeof(Text));
                field.SetValue(ui, fieldType == typeof(GameObject) ? go : (object)go.transform);
            }
            else
            {
                field.SetValue(ui, fieldType.Assembly == type.Assembly ? Wired(ui.gameObject, field.Name, fieldType)
                    : Child(ui.gameObject, field.Name, typeof(RectTransform), fieldType).GetComponent(fieldType));
            }
        }
        return ui;
    }

    // A side bar's menu items sit in its menu panel (MENU/CLOSE and Back outside it); they take clicks and light up on hover
    // through the graphic before their label; the avatar's name is a text.
    static void SideBar(SideBarUIActions sideBar)
    {
        foreach (GameObject button in new[] { sideBar.ProfileButton, sideBar.StagesAndViewpointsButton, sideBar.ParticipantsButton, sideBar.MeasurementToolButton,
            sideBar.TutorialButton, sideBar.HelpButton, sideBar.CalibrateButton, sideBar.PerformanceSettingsButton })
        {
            button.transform.SetParent(sideBar.MenuPanel.transform, false);
            button.AddComponent<Button>();
            button.AddComponent<EventTrigger>();
            Child(button, "Graphic", typeof(RectTransform), typeof(Image), typeof(TogglableGraphic)).transform.SetAsFirstSibling();
        }
        sideBar.AvatarNameText.AddComponent<Text>();
    }

    public static List<GameObject> LoadScene()
    {
        scene = new List<GameObject>();
        // What the scene keeps as assets: prefabs that its fields name and those under a Resources folder. The holder is
        // never active, so a prefab takes no part in the scene until it is instantiated.
        GameObject prefabs = Child(null, "Prefabs");
        Resources.assets["FloatingPanelBillboardDimension"] = Child(prefabs, "FloatingPanelBillboardDimension", typeof(RectTransform), typeof(BillboardDimension));
        Child((GameObject)Resources.assets["FloatingPanelBillboardDimension"], "Label", typeof(RectTransform), typeof(Text));
        Resources.assets["cone"] = Child(prefabs, "cone", typeof(MeshRenderer));

        // The main camera sits in a rig, in whose frame the HUD and the camera's exports read its direction.
        GameObject camera = Child(Root("CameraParent"), "Camera", typeof(Camera), typeof(MoveCamera), typeof(AldeVan.CameraControl), typeof(PostProcessLayer), typeof(CTAA_PC));
        camera.tag = "MainCamera";
        // Screenshots and thumbnails: their renderer and the thumbnail camera's prefab.
        Root("ScreenshotManager", typeof(ScreenshotManager));
        Root("Thumbnails", typeof(Thumbnails)).GetComponent<Thumbnails>().ThumbnailCameraPrefab = Child(null, "ThumbnailCamera", typeof(Camera), typeof(ThumbnailCamera));
        GameObject eventSystem = Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule), typeof(CurvedUIInputModule));

        Root("SettingsManager", typeof(SettingsManager));
        Root("AssetBundleLoaderManager", typeof(AssetBundleLoaderManager));
        Root("SceneManager", typeof(IxvoVo.SceneManager));
        EntityManager entities = Root("EntityManager", typeof(EntityManager)).GetComponent<EntityManager>();
        entities.FastLineRendererPrefab = Child(prefabs, "FastLineRenderer", typeof(DigitalRuby.FastLineRenderer.FastLineRenderer));
        entities.FastCircleRendererPrefab = Child(prefabs, "FastCircleRenderer", typeof(DigitalRuby.FastLineRenderer.FastLineRenderer));
        entities.WorldCalibrationMarkerPrefab = Child(prefabs, "WorldCalibrationMarker");
        Root("MeasuringToolManager", typeof(MeasuringToolManager));
        Root("VivoxVoiceManager", typeof(VivoxVoiceManager));
        Root("ConnectionManager", typeof(ConnectionManager));
        Root("ApplicationStateManager", typeof(ApplicationStateManager));
        // The participants list finds the multiplayer manager under the scene's Managers object.
        Root("Managers", typeof(MultiplayerManager));
        Root("OptiTrackManager", typeof(OptiTrackManager));
        Root("EmptyWorld", typeof(EmptyWorld));
        UserInteractionManager interaction = Root("UserInteractionManager", typeof(UserInteractionManager)).GetComponent<UserInteractionManager>();
        interaction.videoCapturingPanel = Panel(null, "VideoCapturingPanel");
        interaction.ClickToInteractUIPrefab = Child(null, "ClickToInteractUI", typeof(RectTransform), typeof(Canvas));
        Panel(interaction.ClickToInteractUIPrefab, "Label").AddComponent<Text>();
        ManufacturingLabelUIActions manufacturingLabel = Wired<ManufacturingLabelUIActions>(prefabs, "ManufacturingLabel");
        // Its barcode art is missing: one blank sprite stands in.
        manufacturingLabel.BarCodeImages = new[] { Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero) };
        interaction.ManufacturingLabelPrefab = manufacturingLabel.gameObject;
        Root("SunPosition", typeof(SunPosition));
        PPVolumeChooser volumes = Root("PPVolume", typeof(PPVolumeChooser)).GetComponent<PPVolumeChooser>();
        volumes.normalVolume = Child(volumes.gameObject, "NormalVolume", typeof(PostProcessVolume)).GetComponent<PostProcessVolume>();
        volumes.vrVolume = Child(volumes.gameObject, "VRVolume", typeof(PostProcessVolume)).GetComponent<PostProcessVolume>();
        Root("RenderingManager", typeof(RenderingManager));
        // The scape list's bundle waits until ICEscapesManager has read which scapes this platform has.
        AssetBundleLoader scapes = Root("ICEscapesManager", typeof(ICEscapesManager), typeof(AssetBundleLoader)).GetComponent<AssetBundleLoader>();
        scapes.AssetBundleName = "available_scapes";
        scapes.WaitForDepenency = true;
        Root("Calibration", typeof(Calibration));
        Root("SoundManager", typeof(SoundManager));
        Root("EnviroSkyMgr", typeof(EnviroSkyMgr));
        // The sky prefab that the desktop client instantiates under EnviroSkyMgr.
        GameObject enviroStandard = Child(null, "EnviroSky Standard", typeof(EnviroSky));
        GameObject enviroStandardVR = Child(null, "EnviroSky Standard VR", typeof(EnviroSky));
        EnvironmentManager environment = Root("EnvironmentManager", typeof(EnvironmentManager)).GetComponent<EnvironmentManager>();
        environment.EnviroStandard = enviroStandard;
        environment.EnviroStandardVR = enviroStandardVR;

        // The desktop UI with every panel, bar and dialog it holds.
        DesktopUI desktopUI = Wired<DesktopUI>(null, "DesktopUI");
        desktopUI.gameObject.AddComponent<Canvas>();
        // The options menu, off until the title bar opens it, finds the scrim behind it by name and listens for its clicks.
        Child(desktopUI.gameObject, "Scrim", typeof(RectTransform), typeof(Image), typeof(EventTrigger));
        desktopUI.IxvoVoTitleBar.OptionsMenuUI.gameObject.SetActive(false);
        // The prefabs the menu bar is built from, and the bars and panels beside the desktop UI's own.
        Menu menu = desktopUI.MenusUI;
        Type menuItem = typeof(DesktopUI).Assembly.GetType("ZENBEVIO.UI.MenuItemData");
        menu.MenuItemButtonPrefab = Wired(prefabs, "MenuItemButton", menuItem).gameObject;
        menu.MenuItemTogglePrefab = Wired(prefabs, "MenuItemToggle", typeof(DesktopUI).Assembly.GetType("ZENBEVIO.UI.MenuItemToggleData")).gameObject;
        menu.MenuItemButtonPrefab.AddComponent<Button>();
        menu.MenuItemTogglePrefab.AddComponent<Button>();
        menu.MenuPanelPrefab = Panel(prefabs, "MenuPanel");
        menu.HorizontalSeparatorPrefab = Wired(prefabs, "HorizontalSeparator", menuItem).gameObject;
        menu.VerticalSeparatorPrefab = Wired(prefabs, "VerticalSeparator", menuItem).gameObject;
        menu.TooltipPrefab = Wired<Tooltip>(prefabs, "Tooltip").gameObject;
        // The participants list's button: its avatar colour a button, with the mute and report buttons beside it.
        ParticipantButton participant = Wired<ParticipantButton>(prefabs, "ParticipantButton");
        participant.IceCreamImage.gameObject.AddComponent<Button>();
        participant.MuteButton.transform.localPosition = new Vector3(100, 0, 0);
        participant.ReportImage.transform.localPosition = new Vector3(200, 0, 0);
        desktopUI.ParticipantsUI.ButtonPrefab = participant.gameObject;
        Wired<StatusBarUIActions>(desktopUI.gameObject, "StatusBar");
        Wired<ProgressBar>(desktopUI.gameObject, "ProgressBar");
        Wired<CameraControlUIActions>(desktopUI.gameObject, "CameraControls").DOFButtonToggle.gameObject.AddComponent<Image>();
        Wired<FloatingHUDUIActions>(desktopUI.gameObject, "FloatingHUD");
        // The playback controls' audio button shows through its graphic whether the music plays.
        desktopUI.PlaybackControlsUI.AudioButton.AddComponent<TogglableGraphic>();
        SideBar(desktopUI.SideBarUI);
        foreach (Component dialog in new Component[] { desktopUI.PerformanceOptionsUI, desktopUI.ZENBEVIOYesNoDialog, desktopUI.ICE3DOKDialog, desktopUI.ZENBEVIOTwoButtonDialog,
            desktopUI.ZENBEVIOThreeButtonDialog, desktopUI.ZENBEVIOSixButtonDialog, desktopUI.IxvoVoYesNoDialog, desktopUI.IxvoVoOKDialog, desktopUI.IxvoVoTwoButtonDialog,
            desktopUI.IxvoVoThreeButtonDialog, desktopUI.IxvoVoSixButtonDialog })
        {
            dialog.gameObject.SetActive(false);
        }

        // Started without -direct: the client choice panel with the chooser and its pages (off until the panel shows one),
        // the deep links its desktop choice asks about, and the row prefab of the discovery list.
        ClientChooserPanel choicePanel = Wired<ClientChooserPanel>(desktopUI.gameObject, "ClientChooserPanel");
        foreach (FieldInfo field in typeof(ClientChooserPanel).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.IsDefined(typeof(SerializeField), true))
            {
                field.SetValue(choicePanel, Wired(choicePanel.gameObject, field.Name, field.FieldType));
                ((Component)field.GetValue(choicePanel)).gameObject.SetActive(false);
            }
        }
        UnityEngine.Object.Destroy(desktopUI.ClientChoicePanel);
        desktopUI.ClientChoicePanel = choicePanel.gameObject;
        Root("DeepLinkManager", typeof(DeepLinkManager));
        desktopUI.DiscoveryUI.PublicExperiencePrefab = Wired<PublicExperienceUI>(prefabs, "PublicExperience").gameObject;

        // Last, so that its Awake finds the camera, the settings manager and the post-processing volumes.
        ClientChooser chooser = Root("ClientChooser", typeof(ClientChooser)).GetComponent<ClientChooser>();
        chooser.EventSystem = eventSystem;
        List<GameObject> rigs = VRRig(chooser, interaction, prefabs);
        Controllers(chooser, interaction, entities, prefabs);
        Telemetry(chooser, desktopUI);
        Screens(chooser.HMDUI.GetComponent<HMDUIManager>(), prefabs);
        Headset(chooser, interaction, prefabs);
        ClientTypes(chooser, interaction, desktopUI, prefabs);
        Listeners(chooser, prefabs);
        HeadsetControls(chooser.HMDUI.GetComponent<HMDUIManager>());

        foreach (GameObject go in scene)
        {
            go.SetActive(true);
        }
        // ClientChooser has found the compositing objects by name; they stay off until SetupCompositing turns them on.
        Found<SettingsManager>().compositing.SetActive(false);
        scene.AddRange(rigs.Except(scene));
        return scene;
    }

    // The VR rigs that the scene holds switched off; ClientChooser.setupClient switches on the ones its client type uses.
    static List<GameObject> VRRig(ClientChooser chooser, UserInteractionManager interaction, GameObject prefabs)
    {
        chooser.VRTKScripts = Child(null, "VRTKScripts");
        chooser.VRTKManager = Child(null, "VRTKManager");
        chooser.SteamVR = Child(null, "SteamVR");
        // SteamVR's rig: its play area, the head camera and the two controllers that UserInteractionManager finds by name.
        chooser.ViveCameraRig = Child(null, "[CameraRig]", typeof(SteamVR_PlayArea));
        Child(chooser.ViveCameraRig, "Controller (left)");
        Child(chooser.ViveCameraRig, "Controller (right)");
        Child(chooser.ViveCameraRig, "Camera (eye)", typeof(Camera)).tag = "MainCamera";
        // Oculus's rig: OVRManager, and under the tracking space the eye cameras with their anti-aliasing (the centre eye is
        // the viewer's eye position camera) and the hand anchors.
        chooser.riftCamParent = Child(null, "OVRCameraRig", typeof(OVRManager));
        GameObject space = Child(chooser.riftCamParent, "TrackingSpace");
        foreach (string eye in new[] { "LeftEyeAnchor", "RightEyeAnchor", "CenterEyeAnchor" })
        {
            chooser.riftEyePositionCam = Child(space, eye, typeof(Camera), typeof(CTAAVR_OCULUS), typeof(CTAAVelocity_Oculus), typeof(CTAAVRJitter_Oculus));
        }
        chooser.riftEyePositionCam.tag = "MainCamera";
        Child(space, "LeftHandAnchor");
        Child(space, "RightHandAnchor");
        // The HMD UI, which setupClient switches on for a headset, wakes with a HOLOLENS or WMR scene (whose calibration, window
        // title and performance presets go through HMDUIManager.Instance) until setupClient switches it off. Its raycaster is
        // switched on when it starts on either.
        HMDUIManager hmdUI = Wired<HMDUIManager>(null, "HMDUI");
        hmdUI.gameObject.AddComponent<GraphicRaycaster>();
        chooser.HMDUI = hmdUI.gameObject;
        if (!new[] { ClientChooser.ClientType.HOLOLENS, ClientChooser.ClientType.WMR }.Contains(ClientMode()))
        {
            scene.Remove(chooser.HMDUI);
        }
        SideBar(hmdUI.SideBarUI);
        hmdUI.EnterCodeUI = Wired<ExperienceCodeUIActions>(hmdUI.gameObject, "ExperienceCode").gameObject;
        // A button shows through its image, which a fingertip's touch pushes in.
        foreach (Button button in hmdUI.GetComponentsInChildren<Button>(true))
        {
            button.targetGraphic = button.GetComponent<Image>() ?? button.gameObject.AddComponent<Image>();
        }
        // The scape shown around the HMD menus, and the hands that a controller anchor takes, when the viewer is not started -direct.
        chooser.menuScapePrefab = Child(prefabs, "MenuScape");
        interaction.LeftHandPrefab = Child(prefabs, "LeftHand", typeof(HandControllerInput));
        interaction.RightHandPrefab = Child(prefabs, "RightHand", typeof(HandControllerInput));
        // The tweaker manager, under a parent that a direct client moves under the scapes, with the grip tweaker tool set
        // that it always holds and the materials its grips are drawn in.
        TweakerManager tweakers = Child(Root("Tweakers"), "TweakerManager", typeof(TweakerManager)).GetComponent<TweakerManager>();
        tweakers.gripTweakerToolSet = Child(tweakers.gameObject, "GripTweakerToolSet", typeof(GripTweakerToolSet)).GetComponent<GripTweakerToolSet>();
        tweakers.gripTweakerToolSet.baseMaterials = new[] { new Material(Shader.Find("Standard")) };
        tweakers.gripTweakerToolSet.textMaterial = new Material(Shader.Find("GUI/Text Shader"));
        return new List<GameObject> { chooser.VRTKScripts, chooser.VRTKManager, chooser.SteamVR, chooser.ViveCameraRig, chooser.riftCamParent, chooser.HMDUI };
    }

    public static int Main()
    {
        LoadScene();
        FrameLoop.Run(60);
        return 0;
    }
}

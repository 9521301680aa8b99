// The start's part for the in-session screens and the design application's generic data: the stage and calibration
// point lists with their button, the calibration screen, a headset dialog's own menu, the tools menu's button, the
// profile's colour buttons, the 360 video manager with its trigger, the background image, the speed text, the
// skyboxes, the wireframe material, the tile shader, the camera filters' volumes, the floor grid and the interactive
// token. Art is blank. What the code shows only in its state (the simple calibration's steps, the desktop Calibrate
// button, the tools menu, the calibration screen) is built off.
using System.Linq;
using IxvoVo;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using ZENBEVIO.UI;

public static partial class Program
{
    // The component under the scene's roots.
    static T Found<T>() where T : Component
    {
        return scene.Select(go => go.GetComponentInChildren<T>(true)).FirstOrDefault(c => c != null);
    }

    static Material BlankMaterial()
    {
        return new Material(Shader.Find("Standard"));
    }

    static void Screens(HMDUIManager hmdUI, GameObject prefabs)
    {
        DesktopUI desktopUI = Found<DesktopUI>();
        Sprite blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        // A stage's or calibration point's button: its name and number, its thumbnail, its click. The stages list finds
        // its scroll and content by name; the text shown when there is none.
        Calibration calibration = Found<Calibration>();
        GameObject button = Child(prefabs, "GenericCalibrationButton", typeof(RectTransform), typeof(Image), typeof(Button));
        button.GetComponent<Button>().targetGraphic = button.GetComponent<Image>();
        Child(button, "Name", typeof(RectTransform), typeof(Text));
        Child(button, "Number", typeof(RectTransform), typeof(Text));
        Child(button, "Thumbnail", typeof(RectTransform), typeof(RawImage));
        calibration.GenericCalibrationButtonPrefab = button;
        calibration.NoneAvailableTextPrefab = Child(prefabs, "NoneAvailableText", typeof(RectTransform), typeof(Text));
        foreach (StagesUIActions stages in new[] { desktopUI.StagesAndViewpointsUI, hmdUI.StagesUIRoot })
        {
            Panel(Panel(stages.gameObject, "Stages Scroll"), "Stages Scroll Content");
        }
        // The calibration screen: the calibration points' scroll and the start info, off until a calibration state shows them.
        calibration.calibrationScroll = Panel(calibration.gameObject, "Calibration Scroll");
        calibration.calibrationScrollPane = Panel(calibration.calibrationScroll, "Calibration Scroll Content");
        calibration.calibrationInfoStart = Panel(calibration.gameObject, "Calibration Info Start");
        calibration.calibrationScroll.SetActive(false);
        calibration.calibrationInfoStart.SetActive(false);
        // Off until their state shows them: the simple calibration's steps, and the Calibrate button that the side bar turns on for headsets.
        hmdUI.SimpleCalibrationUI.Step1.SetActive(false);
        hmdUI.SimpleCalibrationUI.Step2.SetActive(false);
        hmdUI.SimpleCalibrationUI.gameObject.SetActive(false);
        desktopUI.SideBarUI.CalibrateButton.SetActive(false);
        hmdUI.SideBarUI.CalibrateButton.SetActive(false);
        // A headset's dialog sits in a menu of its own, which the dialog hides and shows with itself.
        foreach (Component dialog in new Component[] { hmdUI.OKDialog, hmdUI.YesNoDialog, hmdUI.TwoButtonDialog, hmdUI.ThreeButtonDialog, hmdUI.SixButtonDialog })
        {
            dialog.transform.SetParent(Panel(hmdUI.gameObject, dialog.name + "Menu").transform, false);
        }

        // The tools menu, hidden until a state shows it; its button shows the ring's state, the measuring tool's icon the tool's.
        ToolsMenuUIActions tools = desktopUI.ToolsMenuUI;
        tools.ToolsButton.AddComponent<Button>().targetGraphic = tools.ToolsButton.GetComponent<Image>();
        Child(tools.MeasurementToolButton, "Icon", typeof(RectTransform), typeof(Image)).transform.SetAsFirstSibling();
        tools.NormalToolsImage = tools.ActiveToolsImage = tools.NormalMeasurementImage = tools.ActiveMeasurementImage = blank;
        tools.gameObject.SetActive(false);

        // The profile's colour choice.
        foreach (UserProfileUI profile in new[] { desktopUI.ProfileUI, hmdUI.ProfileUI })
        {
            foreach (Color color in new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.white })
            {
                ColorButton colorButton = Child(profile.gameObject, "ColorButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ColorButton)).GetComponent<ColorButton>();
                colorButton.parent = profile;
                colorButton.color = color;
                colorButton.GetComponent<Button>().targetGraphic = colorButton.GetComponent<Image>();
            }
        }

        // 360 videos: the player shown on a sphere around the camera, and the trigger placed where a video plays.
        VideoManager videos = Root("VideoManager", typeof(VideoManager)).GetComponent<VideoManager>();
        videos.VideoPlayerRoot = Child(videos.gameObject, "VideoPlayer", typeof(MediaPlayer), typeof(YoutubeLiveStreamSystemAVPRO));
        videos.AVProPlayer = videos.VideoPlayerRoot.GetComponent<MediaPlayer>();
        videos.YouTubePlayer = videos.VideoPlayerRoot.GetComponent<YoutubeLiveStreamSystemAVPRO>();
        videos.YouTubePlayer.mplayer = videos.AVProPlayer;
        videos.VideoSphere = Child(videos.VideoPlayerRoot, "VideoSphere", typeof(UnityStandardAssets.Utility.FollowTarget)).GetComponent<UnityStandardAssets.Utility.FollowTarget>();
        Transporter transporter = Child(prefabs, "VideoTrigger", typeof(Transporter)).GetComponent<Transporter>();
        transporter.Cylinder = Child(transporter.gameObject, "Cylinder");
        transporter.SparkleVFX = Child(transporter.gameObject, "Sparkle", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        transporter.TransportVFX = Child(transporter.gameObject, "Transport", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        videos.VideoTriggerPrefab = transporter.gameObject;
        videos.TransporterGlowingMaterial = BlankMaterial();

        // The background image in front of the camera, and the camera's speed.
        GameObject background = Child(Found<MoveCamera>().gameObject, "Background", typeof(RectTransform), typeof(BackgroundControl));
        Child(background, "Image", typeof(RectTransform), typeof(Image));
        Child(desktopUI.gameObject, "SpeedText", typeof(RectTransform), typeof(Text), typeof(SpeedText));

        // Generic data: the skyboxes, the wireframe material, the tile shader, the camera filters' volumes, the floor grid,
        // and the token that an interactive object shows.
        EnvironmentManager environment = Found<EnvironmentManager>();
        environment.GradientSkyBox = BlankMaterial();
        environment.ImageSkyBox = new[] { BlankMaterial() };
        EntityManager entities = Found<EntityManager>();
        entities.WireFrameMaterial = BlankMaterial();
        entities.TileShader = Shader.Find("Standard");
        PPVolumeChooser volumes = Found<PPVolumeChooser>();
        volumes.oldTVVolume = Child(volumes.gameObject, "OldTVVolume", typeof(PostProcessVolume)).GetComponent<PostProcessVolume>();
        volumes.mosaicVolume = Child(volumes.gameObject, "MosaicVolume", typeof(PostProcessVolume)).GetComponent<PostProcessVolume>();
        volumes.pixelizedVolume = Child(volumes.gameObject, "PixelizedVolume", typeof(PostProcessVolume)).GetComponent<PostProcessVolume>();
        volumes.edgeDetectionVolume = Child(volumes.gameObject, "EdgeDetectionVolume", typeof(PostProcessVolume)).GetComponent<PostProcessVolume>();
        UserInteractionManager interaction = Found<UserInteractionManager>();
        interaction.infiniteGrid = Root("InfiniteGrid", typeof(MeshRenderer), typeof(InfiniteGrid)).GetComponent<InfiniteGrid>();
        InteractiveToken token = Child(Child(prefabs, "InteractiveButton"), "Token", typeof(InteractiveToken)).GetComponent<InteractiveToken>();
        // A pointer's ray meets its face.
        token.Material = Child(token.gameObject, "Material", typeof(MeshRenderer), typeof(BoxCollider)).GetComponent<MeshRenderer>();
        token.Material2 = Child(token.gameObject, "Material2", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        interaction.InteractiveButtonObjectPrefab = token.transform.parent.gameObject;
    }
}

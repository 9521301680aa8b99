// The start's part for a headset's own menus: the HMD UI's billboard menu and the scrim that its title bar's options
// menu (off until the title bar opens it) listens on, the wrist menu that the non-dominant hand makes from its hand
// prefab with the Finishes mode's palette (off until the mode shows it), the hands' menu anchor and fingertip, and the
// simple calibration's floor marker; the tutorial in the centre panel and the discovery list's rows. Art is blank.
using IxvoVo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZENBEVIO.UI;

public static partial class Program
{
    static void Headset(ClientChooser chooser, UserInteractionManager interaction, GameObject prefabs)
    {
        HMDUIManager hmdUI = chooser.HMDUI.GetComponent<HMDUIManager>();
        chooser.HMDUI.AddComponent<BillboardMenu>();
        hmdUI.TitleBar.OptionsMenuUI.gameObject.SetActive(false);
        Child(chooser.HMDUI, "Scrim", typeof(RectTransform), typeof(Image), typeof(EventTrigger));
        // The tutorial shows in the centre panel; the discovery list's rows are the desktop's.
        hmdUI.MarketingUI.transform.SetParent(hmdUI.CenterPanel.transform, false);
        hmdUI.DiscoveryUI.PublicExperiencePrefab = Found<DesktopUI>().DiscoveryUI.PublicExperiencePrefab;

        // The wrist menu: buttons for its menu, finishes, manufacturing info, measuring and exit modes, side by side, each a
        // disc facing the user (its press axis along the menu's forward, which faces the camera).
        TouchableMenu wristMenu = Child(prefabs, "TouchableMenu", typeof(AudioSource), typeof(TouchableMenu)).GetComponent<TouchableMenu>();
        TouchableMenu.ModeType[] modes = { TouchableMenu.ModeType.Menu, TouchableMenu.ModeType.Finishes, TouchableMenu.ModeType.ManufacturingInfo, TouchableMenu.ModeType.Measuring, TouchableMenu.ModeType.Exit };
        wristMenu.m_Buttons = new VirtualButton[modes.Length];
        for (int i = 0; i < modes.Length; i++)
        {
            wristMenu.m_Buttons[i] = Child(wristMenu.gameObject, modes[i] + "Button", typeof(VirtualButton)).GetComponent<VirtualButton>();
            wristMenu.m_Buttons[i].Mode = modes[i];
            wristMenu.m_Buttons[i].transform.localPosition = new Vector3(0.04f * i - 0.08f, 0, 0);
            wristMenu.m_Buttons[i].transform.localRotation = Quaternion.Euler(90, 0, 0);
        }
        // The Finishes mode's palette above the buttons, facing the user like them, its plane in canvas units of a
        // millimetre (as its scrolling reads it) and its depth in metres (as its 5 mm press reads it): its background, the
        // container of its category rows, and the row prefab (a title and a holder of the swatch prefab's copies: a
        // highlight, the finish's image and its name).
        FinishCategoryUI category = Child(prefabs, "FinishCategory", typeof(RectTransform), typeof(FinishCategoryUI)).GetComponent<FinishCategoryUI>();
        category.TitleText = Child(category.gameObject, "TitleText", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        category.SwatchHolder = Panel(category.gameObject, "SwatchHolder");
        category.SwatchPrefab = Wired<FinishSwatchUI>(prefabs, "FinishSwatch").gameObject;
        FinishesPaletteUI palette = Child(wristMenu.gameObject, "FinishesMenuRoot", typeof(RectTransform), typeof(FinishesPaletteUI)).GetComponent<FinishesPaletteUI>();
        palette.Background = Child(palette.gameObject, "Background", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        palette.SwatchesContainer = Panel(palette.gameObject, "SwatchesContainer");
        palette.SwatchCategoryPrefab = category.gameObject;
        palette.transform.localPosition = new Vector3(0, 0.08f, 0);
        palette.transform.localScale = new Vector3(0.001f, 0.001f, 1);
        palette.gameObject.SetActive(false);
        wristMenu.FinishesMenuRoot = palette;
        // Each hand: the wrist menu's anchor above its back, and the index fingertip ahead of it.
        foreach (GameObject hand in new[] { interaction.LeftHandPrefab, interaction.RightHandPrefab })
        {
            HandControllerInput input = hand.GetComponent<HandControllerInput>();
            input.TouchableMenuPrefab = wristMenu.gameObject;
            input.MenuAnchorPoint = Child(hand, "MenuAnchor").transform;
            input.MenuAnchorPoint.localPosition = new Vector3(0, 0.1f, 0);
            input.PointerPosition = Child(hand, "PointerPosition").transform;
            input.PointerPosition.localPosition = new Vector3(0, 0, 0.1f);
        }

        // The floor marker that the simple calibration's first point leaves (its colour fades, its sound plays).
        Found<Calibration>().clickCircleMarkerPrefab = Child(prefabs, "ClickCircleMarker", typeof(MeshRenderer), typeof(AudioSource));
    }
}

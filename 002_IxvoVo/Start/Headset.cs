// The start's part for a headset's own menus: the HMD UI's billboard menu and the scrim that its title bar's options
// menu (off until the title bar opens it) listens on, the wrist menu that the non-dominant hand makes from its hand
// prefab with the Finishes mode's palette (off until the mode shows it), the hands' menu anchor and fingertip, the HMD UI's
// layout and its code screen's keypad, and the simple calibration's floor marker; the tutorial in the centre panel, the
// participants list in the side bar's container, the HMD UI's calibration choices in its menu root and its close button on its
// background, the anchor calibration's text, the file list, and the discovery and participants lists' rows. Art is blank.
using System.Collections.Generic;
using System.Linq;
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
        // The tutorial shows in the centre panel; the discovery list's and the participants list's rows are the desktop's.
        hmdUI.MarketingUI.transform.SetParent(hmdUI.CenterPanel.transform, false);
        hmdUI.DiscoveryUI.PublicExperiencePrefab = Found<DesktopUI>().DiscoveryUI.PublicExperiencePrefab;
        hmdUI.ParticipantsUI.ButtonPrefab = Found<DesktopUI>().ParticipantsUI.ButtonPrefab;
        // The participants list slides out in the side bar's container, hiding with the side bar; the calibration choices sit in
        // the HMD UI's menu root, which the calibration states show, its close button on its background (the code screen's,
        // calibration's and files' states); its normal menu (Calibrate Menu, Stages, Reconnect, Load File) stays on it, outside them.
        hmdUI.ParticipantsUI.transform.SetParent(hmdUI.SideBarUI.ContainerPanel.transform, false);
        foreach (Button button in new[] { hmdUI.UseAdvancedCalibrationButton, hmdUI.SimpleCalibrationButton, hmdUI.DeleteAllAnchorsButton, hmdUI.DeleteStageAnchorsButton,
            hmdUI.DeleteFixedAnchorsButton, hmdUI.RedoExistingSimpleCalibrationButton, hmdUI.UseExistingSimpleCalibrationButton })
        {
            button.transform.SetParent(hmdUI.MenuRoot.transform, false);
        }
        hmdUI.CloseButton.transform.SetParent(hmdUI.BackgroundRoot.transform, false);
        // The anchor calibration's text, and the file list with the scroll and content that it finds by name.
        Child(hmdUI.CalibrationRoot, "VRCalibrationText", typeof(RectTransform), typeof(Text));
        hmdUI.FilesUIRoot.AddComponent<FileWithinFileUIActions>();
        Panel(Panel(hmdUI.FilesUIRoot, "FileWithinFile Scroll"), "FileWithinFile Scroll Content");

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
        // Its rows, each a title over its swatches side by side, fill the container one under another from the background's
        // upper-left corner.
        palette.SwatchesContainer.AddComponent<VerticalLayoutGroup>();
        category.gameObject.AddComponent<VerticalLayoutGroup>();
        category.SwatchHolder.AddComponent<HorizontalLayoutGroup>();
        palette.Background.rectTransform.sizeDelta = palette.SwatchesContainer.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
        palette.transform.localPosition = new Vector3(0, 0.26f, 0);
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

        // The HMD UI is a world-space canvas in millimetres (a touchable button rests 40 units, 4 cm, out of its panel and
        // takes a fingertip as near from 250). The lists that the code fills on it place their rows one under another.
        chooser.HMDUI.transform.localScale = Vector3.one * 0.001f;
        foreach (Transform list in HeadsetLists(hmdUI))
        {
            list.gameObject.AddComponent<VerticalLayoutGroup>();
        }
        // The code screen's keypad, under the root of its pushable buttons that the screen shows on a headset: keys 1-9, Clear,
        // 0 and <, each a button whose click hands its label to the keypad.
        NumericKeyboard keypad = Child(hmdUI.EnterCodeUI.GetComponent<ExperienceCodeUIActions>().PushableButtonRoot, "NumericKeyboard", typeof(RectTransform),
            typeof(NumericKeyboard)).GetComponent<NumericKeyboard>();
        foreach (string key in new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "Clear", "0", "<" })
        {
            Button button = Control(keypad, key);
            Text label = button.GetComponentInChildren<Text>();
            label.text = key;
            button.onClick.AddListener(() => keypad.keyboardButtonClicked(label));
        }

        // The floor marker that the simple calibration's first point leaves (its colour fades, its sound plays).
        Found<Calibration>().clickCircleMarkerPrefab = Child(prefabs, "ClickCircleMarker", typeof(MeshRenderer), typeof(AudioSource));
    }

    // The HMD UI's lists that the code fills: the experiences found, the participants, the stages and the files.
    static Transform[] HeadsetLists(HMDUIManager hmdUI)
    {
        return new[] { hmdUI.DiscoveryUI.ContentPanel, hmdUI.ParticipantsUI.ContentPanel.transform, hmdUI.StagesUIRoot.transform.Find("Stages Scroll/Stages Scroll Content"),
            hmdUI.FilesUIRoot.transform.Find("FileWithinFile Scroll/FileWithinFile Scroll Content") };
    }

    // Where a fingertip pushes the HMD UI's controls, once the scene holds them all, in its millimetres: left of its middle the
    // buttons of each panel (and the HMD UI's own) side by side, the keypad's three a row, each panel's row under the one
    // before; right of its middle the side bar's MENU/CLOSE button (where the side bar places it, twice its size) and,
    // beyond it, the lists side by side, their rows going down from the top row.
    static void HeadsetControls(HMDUIManager hmdUI)
    {
        var rows = new List<(List<Button> buttons, int columns)>();
        foreach (Transform panel in hmdUI.GetComponentsInChildren<Transform>(true))
        {
            List<Button> buttons = panel.Cast<Transform>().Select(child => child.GetComponent<Button>()).Where(button => button != null).ToList();
            if (buttons.Count > 0)
            {
                rows.Add((buttons, panel.GetComponent<NumericKeyboard>() != null ? 3 : buttons.Count));
            }
        }
        float top = 50f * rows.Sum(row => (row.buttons.Count + row.columns - 1) / row.columns), y = top;
        foreach ((List<Button> buttons, int columns) in rows)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].transform.position = hmdUI.transform.TransformPoint(new Vector3(-100 * (columns - i % columns), y - 50 - 100 * (i / columns), 0));
            }
            y -= 100 * ((buttons.Count + columns - 1) / columns);
        }
        Transform[] lists = HeadsetLists(hmdUI);
        for (int i = 0; i < lists.Length; i++)
        {
            lists[i].position = hmdUI.transform.TransformPoint(new Vector3(300 + 100 * i, top - 50, 0));
        }
    }
}

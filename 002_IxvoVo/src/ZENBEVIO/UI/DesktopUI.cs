/*
 * Drives the desktop client's window frame and its menu system. It builds menu bars and popup
 * menus at run time from semicolon-delimited strings, sends each clicked menu item as a text
 * command through ConnectionManager, and applies later remote updates to items that already exist.
 * Every frame, Update watches the screen size and both toolbars. When it flags a recalculation, it
 * shrinks the main camera's viewport below the UI and moves toolbar items that no longer fit into
 * the "More" popups. Open popups form a chain tracked by currentOpenMenu, which openMenu and the
 * close methods walk through parentMenu links, stopping at horizontal bars.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnigineApp.Messaging.Command.Invoker;
using System.Collections.Generic;
using System.Linq;
using IxvoVo;

namespace ZENBEVIO.UI
{
    public class DesktopUI : MonoBehaviour
    {

        //-------------------------------------------------------------------------
        // Static Members
        public static DesktopUI Instance;

        //-------------------------------------------------------------------------
        // Members - Main UI

        [Header("ZENBEVIO UI")]
        public Menu MenusUI;
        public Text AnnotationText;
        public Text WindowTitle;
        /// <summary>
        /// FrameTitleBar and FrameBorders are shown only when useSystemBorders is false, and
        /// SystemTitleBar only when it is true. The height of FrameTitleBar counts toward
        /// GetUIHeight only in the drawn-frame case.
        /// </summary>
        public GameObject FrameTitleBar;
        public GameObject SystemTitleBar;
        public GameObject FrameBorders;
        /// <summary>
        /// set3dMenuVisibility switches all of these on or off together, skipping null entries, so
        /// unassigned slots in the inspector array do no harm.
        /// </summary>
        public GameObject[] FrameElements;


        [Header("IxvoVo UI")]
        public DiscoveryUI DiscoveryUI;
        public UserProfileUI ProfileUI;
        public TitleBarUIActions IxvoVoTitleBar;
        public GameObject IxvoVoBaseBar;
        public ExperienceCodeUIActions EnterExperienceCodeUI;
        public SideBarUIActions SideBarUI;
        public StagesUIActions StagesAndViewpointsUI;
        public ParticipantsUIActions ParticipantsUI;
        public TutorialUIActions TutorialUI;
        public MarketingUIActions MarketingUI;
        public GameObject CenterPanel;
        /// <summary>
        /// Null-checked in set3dMenuVisibility before the first SetActive call, and then toggled
        /// again according to the border mode.
        /// </summary>
        public GameObject TopBarClickerPanel;
        public GameObject InFrontPanel;
        public GameObject ClientChoicePanel;
        public ToolsMenuUIActions ToolsMenuUI;
        public PlaybackControlUIActions PlaybackControlsUI;
        public PerformanceOptionsUI PerformanceOptionsUI;
        public GameObject WatermarkPanel;
        public GameObject ModalPanel;

        [Header("Dialogs - ZENBEVIO")]
        public YesNoDialog ZENBEVIOYesNoDialog;
        public OKDialog ICE3DOKDialog;
        public TwoButtonDialog ZENBEVIOTwoButtonDialog;
        public ThreeButtonDialog ZENBEVIOThreeButtonDialog;
        public SixButtonDialog ZENBEVIOSixButtonDialog;

        [Header("Dialogs - IxvoVo")]
        public YesNoDialog IxvoVoYesNoDialog;
        public OKDialog IxvoVoOKDialog;
        public TwoButtonDialog IxvoVoTwoButtonDialog;
        public ThreeButtonDialog IxvoVoThreeButtonDialog;
        public SixButtonDialog IxvoVoSixButtonDialog;

        //-------------------------------------------------------------------------
        // Members - Buttons

        [Header("Buttons")]
        public GameObject MaximizeButton;

        //-------------------------------------------------------------------------
        // Members - Cursors

        [Header("Cursors")]
        public Texture2D handCursor;

        //-------------------------------------------------------------------------
        // Members - Menu Dimensions

        private MenuData menuFloating = null;
        /// <summary>
        /// Overflow popups for the large and small toolbars. buildMenus creates each one lazily on
        /// its first run, and UpdateFloatingMenuMore refills them whenever items stop fitting.
        /// </summary>
        private MenuData menuFloatingMoreLarge = null;
        private MenuData menuFloatingMoreSmall = null;
        /// <summary>
        /// Every root menu built by buildMenus is kept here, so that updateMenuItem can offer each
        /// remote update to all roots; nothing is ever removed.
        /// </summary>
        private List<MenuData> rootMenus = new List<MenuData>();
        /// <summary>
        /// The innermost open menu, or null when none is open. openMenu and the close methods walk
        /// upward from it through parentMenu, and horizontal bars end that walk.
        /// </summary>
        private MenuData currentOpenMenu = null;
        private MenuItemToggleData gridMenu = null;
        /// <summary>
        /// Extra space reserved at the right end of a toolbar. The small bar adds the width of the
        /// speed text panel to it, so with a 60 px panel its buffer is 64.
        /// </summary>
        private const float MENU_RIGHT_JUSTIFY_BUFFER = 4.0f;
        /// <summary>
        /// Start at -1, which never matches a real screen size, so the first Update with
        /// connectDirectlyToICE set always flags a recalculation.
        /// </summary>
        private int lastWidth = -1;
        private int lastHeight = -1;

        //-------------------------------------------------------------------------
        // Members - Misc

        private bool needToRecalculateMenuPositions;
        /// <summary>
        /// Static, so it is shared by every instance and set through UseSystemBorders. It only
        /// affects layout when set3dMenuVisibility or GetUIHeight next runs, so it must be set
        /// before show3dMenu to take effect.
        /// </summary>
        private static bool useSystemBorders = false;

        //*************************************************************************
        // Functions - Public - Unity
        //*************************************************************************

        private void Awake()
        {
            // Published before any Start runs, so other components can use Instance from their own
            // Start.
            Instance = this;

            // The frame elements begin hidden until show3dMenu is called.
            hide3dMenu();
        }

        //-------------------------------------------------------------------------
        private void Start()
        {
            // Runs once at startup. Update calls it again whenever a menu recalculation is
            // flagged.
            updateCameraRect();

            // When the windowed client is not attached directly through connectDirectlyToICE, no
            // 3D window is framed by this UI, so full-screen mode is turned off.
            if (!IxvoVo.Settings.connectDirectlyToICE && ClientChooser.isWindowedClient())
            {
                Screen.fullScreen = false; // Don't use full screen when it doesn't have a 3D window.
            }
        }

        //-------------------------------------------------------------------------
        private void updateCameraRect()
        {
            // Leaves the camera viewport untouched for non-windowed clients.
            float uiHeight = GetUIHeight();

            if (ClientChooser.isWindowedClient())
            {
                GameObject cameraGameObj = ClientChooser.getMainCamera();
                // The camera rect is in normalized viewport units, so the UI height is turned into
                // a fraction of the screen. For example, 120 px of UI on a 1080 px screen gives
                // 0.111, and a rect of height 0.889 anchored at y 0 keeps the 3D view below the
                // menus.
                float pixelPercentage = uiHeight / Screen.height;
                Rect rect = new Rect(0, 0, 1, 1 - pixelPercentage);
                cameraGameObj.GetComponent<Camera>().rect = rect;
            }
        }

        //-------------------------------------------------------------------------
        internal float GetUIHeight()
        {
            // Returns 0 unless the client is windowed and connectDirectlyToICE is set, which
            // leaves the camera at the full viewport in every other case.
            if (IxvoVo.Settings.connectDirectlyToICE && ClientChooser.isWindowedClient())
            {
                // The height is the sum of the menu panel and both toolbar panels.
                float uiHeight = MenusUI.MenuPanel.GetComponent<RectTransform>().rect.height +
                MenusUI.MenuBarLargePanel.GetComponent<RectTransform>().rect.height +
                MenusUI.MenuBarSmallPanel.GetComponent<RectTransform>().rect.height;

                // With system borders the OS draws the title bar outside the client area, so only
                // the drawn FrameTitleBar adds to the height.
                if (!useSystemBorders)
                {
                    uiHeight += FrameTitleBar.GetComponent<RectTransform>().rect.height;
                }

                return uiHeight;
            }
            else
            {
                return 0;
            }
        }

        //-------------------------------------------------------------------------
        public bool IsInputProcessingAllowed()
        {
            // Scene input is allowed only when the pointer is not over any UI element and no
            // window drag of any kind is in progress.
            return !EventSystem.current.IsPointerOverGameObject() && ApplicationStateManager.Instance.DragMode == ApplicationStateManager.DraggingType.None;
        }

        //-------------------------------------------------------------------------
        private void Update()
        {
            // Resizes are polled only in connectDirectlyToICE mode. Otherwise only the toolbars'
            // own reports can start a recalculation.
            if (Settings.connectDirectlyToICE)
            {
                if (Screen.height != lastHeight || Screen.width != lastWidth)
                {
                    needToRecalculateMenuPositions = true;
                }
            }

            // This update segment checks for any status updates for the small and big menus. For example, if the menu indicates
            // that there are hidden toolbar items that have been overflowed onto the "More" pulldown menu, then we need to recalculate
            // the UI. Hence the needToRecalculateMenuPositions defines when a recalculation of the UI is necessary as well.

            MenuData dataLarge = MenusUI.MenuBarLargePanel.GetComponent<MenuData>();
            if (dataLarge != null)
            {
                // The current flag is passed into calculateDimensions and its result stored back,
                // so each toolbar can raise the flag. Because the result replaces the flag, the
                // small bar's call receives whatever the large bar's call returned.
                needToRecalculateMenuPositions = dataLarge.calculateDimensions(needToRecalculateMenuPositions);
            }
            MenuData dataSmall = MenusUI.MenuBarSmallPanel.GetComponent<MenuData>();
            if (dataSmall != null)
            {
                needToRecalculateMenuPositions = dataSmall.calculateDimensions(needToRecalculateMenuPositions);
            }

            if (needToRecalculateMenuPositions)
            {
                // The viewport is refreshed first, because the toolbar heights may have changed
                // and the camera must stay below them.
                updateCameraRect();

                if (menuFloatingMoreLarge != null)
                {
                    UpdateFloatingMenuMore(MenusUI.MenuBarLargePanel, menuFloatingMoreLarge, MenusUI.LargePanelMoreButton);
                }

                if (menuFloatingMoreSmall != null)
                {
                    UpdateFloatingMenuMore(MenusUI.MenuBarSmallPanel, menuFloatingMoreSmall, MenusUI.SmallPanelMoreButton);
                }

                // The handled size is recorded and the flag cleared, so the same size does not
                // trigger the work again on the next frame.
                lastHeight = Screen.height;
                lastWidth = Screen.width;
                needToRecalculateMenuPositions = false;
            }
        }

        //-------------------------------------------------------------------------
        private void UpdateFloatingMenuMore(GameObject menuBar, MenuData menuFloating, GameObject moreButton)
        {
            // Rebuilds an overflow popup from scratch: every item of menuBar that extends past the
            // bar's width gets a proxy entry in menuFloating that clicks the real toolbar button.
            List<MenuItemData> menusToShow = new List<MenuItemData>();
            float menuToolbarWidth;

            Rect dim = menuBar.GetComponent<RectTransform>().rect;
            menuToolbarWidth = dim.width;

            // The search covers all descendants, including items inside nested menus parented
            // under the bar.
            foreach (MenuItemData menuItemData in menuBar.GetComponentsInChildren<MenuItemData>())
            {
                RectTransform transform = menuItemData.gameObject.GetComponent<RectTransform>();

                // Separators are named "<bar>" by buildMenus and are never moved into the overflow
                // list.
                if (!menuItemData.name.StartsWith("<bar>"))
                {
                    float xPosition = transform.position.x;
                    dim = transform.rect;
                    float width = dim.width;

                    // An item overflows when its right edge passes the bar width. For example,
                    // with a bar 800 wide, an item at x 760 and 60 wide ends at 820 and is listed.
                    if (xPosition + width > menuToolbarWidth)
                    {
                        menusToShow.Add(menuItemData);
                    }
                }
            }

            // The old proxy entries are dropped both from the item list and from the hierarchy.
            // Only children carrying ToolBarButtonRef are destroyed, so the popup's own panel is
            // kept.
            menuFloating.menuItems.Clear();

            foreach (ToolBarButtonRef toolBarButtonRef in menuFloating.GetComponentsInChildren<ToolBarButtonRef>())
            {
                Destroy(toolBarButtonRef.gameObject);
            }

            foreach (MenuItemData menuItemData in menusToShow)
            {
                // The proxy is a plain enabled text command named after the toolbar item, with no
                // shortcut, no tooltip and no texture (-1).
                GameObject menuItem = CreateMenuCommand(MenuStyle.MenuFloating, menuFloating, LabelStyle.Text, MenuItemAlignment.Left, true, menuItemData.gameObject.name, "", "", -1);
                menuItem.AddComponent<ToolBarButtonRef>().ToolBarButton = menuItemData.GetComponent<Button>();
                // The proxy sends no command of its own. It re-raises the original button's
                // onClick, so any listeners the real button has run unchanged.
                menuItem.GetComponent<Button>().onClick.AddListener(() =>
                {
                    menuItem.GetComponent<ToolBarButtonRef>().ToolBarButton.onClick.Invoke();
                });
            }

            // The More button is shown only while at least one item overflows. The activeSelf
            // checks avoid calling SetActive when its state already matches.
            if (!moreButton.activeSelf && menusToShow.Count > 0)
            {
                moreButton.SetActive(true);
            }
            else if (moreButton.activeSelf && menusToShow.Count == 0)
            {
                moreButton.SetActive(false);
            }

            // Forces a full size pass on the popup after its entries changed.
            menuFloating.calculateDimensions(true);
        }

        //-------------------------------------------------------------------------
        void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                // Losing focus, for example by switching to another window, closes any open popup
                // chain so it does not stay open in the background.
                closeCurrentMenu();
            }
        }

        //-------------------------------------------------------------------------
        public static void UseSystemBorders(bool useSystem)
        {
            useSystemBorders = useSystem;
        }

        public void OnCloseClicked()
        {
            // The window buttons only forward to ApplicationStateManager, which owns the window
            // state.
            ApplicationStateManager.Instance.HideWindow();
        }

        public void OnMaximizeClicked()
        {
            ApplicationStateManager.Instance.ToggleMaximization();
        }

        public void OnMinimizeClicked()
        {
            ApplicationStateManager.Instance.Minimize();
        }

        //*************************************************************************
        // Functions - Public - Menus
        //*************************************************************************

        public void ShowFloatingMenu(Vector3 anchorPosition)
        {
            // Uses the most recent floating menu built by buildMenus. It does nothing while none
            // has been built, because the overload ignores null.
            ShowFloatingMenu(menuFloating, anchorPosition);
        }

        //-------------------------------------------------------------------------
        public void ShowFloatingMenu(MenuData menu, Vector3 anchorPosition)
        {
            if (menu != null)
            {
                // Unity screen positions grow upward from the bottom, so subtracting the screen
                // height gives a negative offset from the top edge. An anchor y of 1000 on a 1080
                // px screen becomes -80.
                menu.SetPosition(anchorPosition.x, anchorPosition.y - Screen.height);
                // Opened as a rollover, so the toggle-close rule in openMenu, which needs a click
                // on a bar-level menu, does not apply.
                openMenu(menu, MenuEventType.Rollover);
            }
        }

        //-------------------------------------------------------------------------
        public void RecalculateMenuPositions()
        {
            // The work is deferred to the next Update, so several requests in one frame cost a
            // single pass.
            needToRecalculateMenuPositions = true;
        }

        //-------------------------------------------------------------------------
        public void OnLargeMenuMoreButtonClicked()
        {
            RectTransform transform = MenusUI.LargePanelMoreButton.GetComponent<RectTransform>();
            // The popup is anchored one button width to the right and one button height below the
            // button's pivot.
            ShowFloatingMenu(menuFloatingMoreLarge, transform.position + new Vector3(transform.rect.width, -transform.rect.height, 0));
        }

        //-------------------------------------------------------------------------
        internal void show3dMenu()
        {
            set3dMenuVisibility(true);
        }

        //-------------------------------------------------------------------------
        internal void hide3dMenu()
        {
            set3dMenuVisibility(false);
        }

        //-------------------------------------------------------------------------
        private void set3dMenuVisibility(bool visible)
        {
            // Hiding touches only the frame elements and the top bar clicker. The title bars and
            // borders keep their last state until the menu is shown again.
            for (int i = 0; i < FrameElements.Length; i++)
            {
                if (FrameElements[i] != null)
                {
                    FrameElements[i].SetActive(visible);
                }
            }

            if (TopBarClickerPanel != null)
            {
                TopBarClickerPanel.SetActive(visible);
            }

            if (visible)
            {
                // The two modes are mirror images. Each shows one title bar, hides the other, and
                // re-anchors the menu panel and the popup parent to the top edge.
                if (useSystemBorders)
                {
                    FrameTitleBar.SetActive(false);
                    FrameBorders.SetActive(false);
                    SystemTitleBar.SetActive(true);
                    TopBarClickerPanel.SetActive(false);

                    // Adjust the size of the parent panel containing the menus so that the menus render
                    // below the unity title bar
                    RectTransform parentOfMenuPanelTransform = MenusUI.GetComponent<RectTransform>();
                    // An inset of minus the panel's own height moves the panel up by exactly that
                    // height while keeping its size.
                    parentOfMenuPanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -parentOfMenuPanelTransform.rect.height, parentOfMenuPanelTransform.rect.height);

                    // Mold the popup parent adjacent to the parent containing the menu so that it also
                    // gets pushed down below the unity title bar
                    RectTransform menuPanelTransform = MenusUI.PopupMenuParent.GetComponent<RectTransform>();
                    // The popup parent is inset by the menu panel's height, so popups start right
                    // under the moved menu panel.
                    menuPanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, parentOfMenuPanelTransform.rect.height, menuPanelTransform.rect.height);
                }
                else
                {
                    FrameTitleBar.SetActive(true);
                    FrameBorders.SetActive(true);
                    SystemTitleBar.SetActive(false);
                    TopBarClickerPanel.SetActive(true);

                    // Adjust the size of the parent panel containing the menus so that the menus render
                    // adjacently above it
                    RectTransform parentOfMenuPanelTransform = MenusUI.GetComponent<RectTransform>();
                    // Zero insets return both panels flush to the top edge, undoing the
                    // system-borders offsets if the mode changed.
                    parentOfMenuPanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, parentOfMenuPanelTransform.rect.height);

                    // Mold the popup parent adjacent to the parent containing the menu so that it also
                    // renders above it
                    RectTransform menuPanelTransform = MenusUI.PopupMenuParent.GetComponent<RectTransform>();
                    menuPanelTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, menuPanelTransform.rect.height);
                }
            }
        }

        //-------------------------------------------------------------------------
        public void OnSmallMenuMoreButtonClicked()
        {
            RectTransform transform = MenusUI.SmallPanelMoreButton.GetComponent<RectTransform>();
            // Same anchoring as the large bar's More button: right edge, one height down.
            ShowFloatingMenu(menuFloatingMoreSmall, transform.position + new Vector3(transform.rect.width, -transform.rect.height, 0));
        }

        //-------------------------------------------------------------------------
        internal void buildMenus(string value, MenuStyle menuStyle, MenuData currentMenu = null)
        {
            // Menus are built only for a windowed client in connectDirectlyToICE mode. Other calls
            // return without touching any state.
            if (!ClientChooser.isWindowedClient() || !Settings.connectDirectlyToICE)
            {
                return;
            }

            // When a menu is passed in, the entries are appended to it and it serves as the root
            // whose dimensions are recalculated at the end.
            MenuData root = currentMenu;

            // Both overflow popups are created on the first build of any style, so
            // UpdateFloatingMenuMore never receives a null popup from here.
            if (menuFloatingMoreLarge == null)
            {
                InitializePopupMenu(ref menuFloatingMoreLarge, "More Popup Large");
            }

            if (menuFloatingMoreSmall == null)
            {
                InitializePopupMenu(ref menuFloatingMoreSmall, "More Popup Small");
            }

            if (currentMenu == null)
            {
                GameObject parentPanel = MenusUI.MenuPanel;
                MenuOrientation orientation = MenuOrientation.Horizontal;

                // The menu style picks the host panel. Large and small bars reuse their fixed
                // panels, a floating menu gets a fresh vertical panel under the popup parent, and
                // any other style uses the main menu panel.
                switch (menuStyle)
                {
                    case MenuStyle.MenuBarLarge:
                        parentPanel = MenusUI.MenuBarLargePanel;
                        break;
                    case MenuStyle.MenuBarSmall:
                        parentPanel = MenusUI.MenuBarSmallPanel;
                        break;
                    case MenuStyle.MenuFloating:
                        orientation = MenuOrientation.Vertical;
                        parentPanel = Instantiate(MenusUI.MenuPanelPrefab, MenusUI.PopupMenuParent.transform);
                        break;
                    default:
                        parentPanel = MenusUI.MenuPanel;
                        break;
                }

                MenuData newMenu = parentPanel.AddComponent<MenuData>();
                newMenu.Initialize(null, menuStyle, orientation);
                // Every root, floating ones included, stays registered for updateMenuItem.
                rootMenus.Add(newMenu);
                currentMenu = newMenu;
                root = newMenu;

                // Each floating build replaces the menuFloating reference, so ShowFloatingMenu
                // always opens the newest one. The panel starts hidden until it is opened.
                if (menuStyle == MenuStyle.MenuFloating)
                {
                    menuFloating = newMenu;
                    parentPanel.name = "MENU FLOATING";
                    parentPanel.SetActive(false);
                }

                switch (menuStyle)
                {
                    case MenuStyle.MenuBarLarge:
                        currentMenu.rightJustifyBuffer = MENU_RIGHT_JUSTIFY_BUFFER;
                        break;
                    case MenuStyle.MenuBarSmall:
                        // The small bar reserves room for the speed text panel as well as the
                        // fixed buffer.
                        currentMenu.rightJustifyBuffer = MENU_RIGHT_JUSTIFY_BUFFER + MenusUI.SpeedTextPanel.GetComponent<RectTransform>().rect.width;
                        break;
                }
            }

            // Format: entries are separated by ';', the fields within an entry by '|', and each
            // field is key=value. For example,
            // "type=Menu|name=File;<start>;name=Open|type=Command;<end>" creates a File menu,
            // descends into it on <start>, adds Open there, and climbs back to the bar on <end>.
            string[] entries = value.Split(';');

            for (int i = 0; i < entries.Length; i++)
            {
                string[] tokensInEntry = entries[i].Split('|');
                // The lookahead lets a menu entry see whether a "<start>" directly follows it,
                // which decides whether later entries go into its submenu.
                string nextToken = (i + 1 < entries.Length) ? entries[i + 1] : "";

                // Only entries with at least two fields are items. A lone field is treated as a
                // marker, and an empty entry, such as one left after a trailing ';', falls through
                // without effect.
                if (tokensInEntry.Length > 1)
                {
                    MenuItemType type = MenuItemType.Command;
                    LabelStyle labelStyle = LabelStyle.Text;
                    MenuItemAlignment align = MenuItemAlignment.Left;
                    bool enabled = true;
                    bool toggled = false;
                    string name = "";
                    string shortcut = "";
                    string tooltip = null;
                    long textureId = -1;
                    bool showToggle = true;

                    // Unknown keys are ignored. Enum and bool values go through Parse, so a
                    // misspelled value throws and ends the build at that entry.
                    for (int j = 0; j < tokensInEntry.Length; j++)
                    {
                        string[] nameAndValue = tokensInEntry[j].Split('=');
                        if (nameAndValue[0].Equals("name"))
                        {
                            name = nameAndValue[1];
                        }
                        else if (nameAndValue[0].Equals("shortcut"))
                        {
                            shortcut = nameAndValue[1];
                        }
                        else if (nameAndValue[0].Equals("tooltip"))
                        {
                            tooltip = nameAndValue[1];
                        }
                        else if (nameAndValue[0].Equals("type"))
                        {
                            type = (MenuItemType)System.Enum.Parse(typeof(MenuItemType), nameAndValue[1]);
                        }
                        else if (nameAndValue[0].Equals("texture"))
                        {
                            textureId = long.Parse(nameAndValue[1]);
                        }
                        else if (nameAndValue[0].Equals("labelStyle"))
                        {
                            labelStyle = (LabelStyle)System.Enum.Parse(typeof(LabelStyle), nameAndValue[1]);
                        }
                        else if (nameAndValue[0].Equals("align"))
                        {
                            align = (MenuItemAlignment)System.Enum.Parse(typeof(MenuItemAlignment), nameAndValue[1]);
                        }
                        else if (nameAndValue[0].Equals("toggled"))
                        {
                            toggled = bool.Parse(nameAndValue[1]);
                        }
                        else if (nameAndValue[0].Equals("enabled"))
                        {
                            enabled = bool.Parse(nameAndValue[1]);
                        }
                        else if (nameAndValue[0].Equals("showToggle"))
                        {
                            showToggle = bool.Parse(nameAndValue[1]);
                        }
                    }

                    if (type == MenuItemType.Menu || type == MenuItemType.ToggleMenu)
                    {
                        // The returned menu becomes the insertion point: the new submenu if
                        // "<start>" follows, otherwise the menu the item was added to.
                        currentMenu = CreateMenuOrToggleMenu(menuStyle, currentMenu, root, nextToken, type, labelStyle, align, enabled, toggled, name, shortcut, tooltip, textureId);
                    }
                    else if (type == MenuItemType.Command)
                    {
                        GameObject menuobj = CreateMenuCommand(menuStyle, currentMenu, labelStyle, align, enabled, name, shortcut, tooltip, textureId);
                        // name is declared inside the loop body, so each listener captures its own
                        // item name and not the last one parsed.
                        menuobj.GetComponent<Button>().onClick.AddListener(() =>
                        {
                            ((ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker)))
                                .sendCommand(name + getMenuItemSpecificParameters(name));
                            handleLocalActions(name);
                            closeCurrentMenu();
                        });
                    }
                    else if (type == MenuItemType.ToggleCommand)
                    {
                        CreateToggleCommand(menuStyle, currentMenu, labelStyle, align, enabled, toggled, name, shortcut, tooltip, textureId, showToggle);
                    }
                }
                else if (tokensInEntry.Length == 1 && !tokensInEntry[0].Equals("<start>"))
                {
                    if (tokensInEntry[0].Equals("<end>"))
                    {
                        // Climbs one level. The "<end>" markers must balance the "<start>"
                        // markers, because climbing past a root sets currentMenu to its
                        // parentMenu, which would then be used by later entries.
                        currentMenu = currentMenu.parentMenu;
                    }
                    else if (tokensInEntry[0].Equals("<bar>"))
                    {
                        GameObject newEntry = null;

                        // The separator runs across the menu's direction: horizontal in vertical
                        // popups, vertical in horizontal bars.
                        if (currentMenu.orientation == MenuOrientation.Vertical)
                        {
                            newEntry = Instantiate(MenusUI.HorizontalSeparatorPrefab, currentMenu.transform);
                        }
                        else
                        {
                            newEntry = Instantiate(MenusUI.VerticalSeparatorPrefab, currentMenu.transform);
                        }

                        MenuItemData newMenuItem = newEntry.GetComponent<MenuItemData>();
                        newMenuItem.Initialize(currentMenu, menuStyle, false);
                        currentMenu.menuItems.Add(newMenuItem);
                        // The "<bar>" name is what UpdateFloatingMenuMore uses to keep separators
                        // out of the overflow popup.
                        newMenuItem.name = tokensInEntry[0];
                    }
                }

                // Moved back to the end after every entry, so the More button, and on the small
                // bar the speed text before it, stay after every newly added item.
                switch (menuStyle)
                {
                    case MenuStyle.MenuBarLarge:
                        MenusUI.LargePanelMoreButton.transform.SetAsLastSibling();
                        break;
                    case MenuStyle.MenuBarSmall:
                        MenusUI.SpeedTextPanel.transform.SetAsLastSibling();
                        MenusUI.SmallPanelMoreButton.transform.SetAsLastSibling();
                        break;
                }
            }

            // One forced size pass once all entries have been added.
            root.calculateDimensions(true);

            switch (menuStyle)
            {
                case MenuStyle.MenuBarLarge:
                    // Refreshes the overflow popup for the bar just built, since new items may
                    // already be too wide to fit.
                    UpdateFloatingMenuMore(MenusUI.MenuBarLargePanel, menuFloatingMoreLarge, MenusUI.LargePanelMoreButton);
                    break;
                case MenuStyle.MenuBarSmall:
                    UpdateFloatingMenuMore(MenusUI.MenuBarSmallPanel, menuFloatingMoreSmall, MenusUI.SmallPanelMoreButton);
                    break;
            }
        }

        internal static void addChangeCursorToAllComponents(Transform transform)
        {
            // The true argument includes inactive children, so buttons in hidden popups also get
            // the cursor component. An existing ChangeCursor is never added twice.
            foreach (Button button in transform.GetComponentsInChildren<Button>(true)) // Added (true) to get inactive too.
            {
                if (button.gameObject.GetComponent<ChangeCursor>() == null)
                {
                    button.gameObject.AddComponent<ChangeCursor>();
                }
            }

            foreach (Toggle toggle in transform.GetComponentsInChildren<Toggle>(true))
            {
                if (toggle.gameObject.GetComponent<ChangeCursor>() == null)
                {
                    toggle.gameObject.AddComponent<ChangeCursor>();
                }
            }
        }

        //*************************************************************************
        // Functions - Private - Menus
        //*************************************************************************

        private MenuData CreateMenuOrToggleMenu(MenuStyle menuStyle, MenuData currentMenu, MenuData root, string nextToken,  MenuItemType type, LabelStyle labelStyle, MenuItemAlignment align, bool enabled, bool toggled, string name, string shortcut, string tooltip, long textureId)
        {
            // Creates a menu item in currentMenu together with a hidden vertical submenu panel
            // under the popup parent, and wires the item either to open the submenu or to flip and
            // report its toggle state.
            GameObject newMenuPanel;
            GameObject newEntry;
            MenuItemData newMenuItem = null;

            if (type == MenuItemType.Menu)
            {
                newEntry = Instantiate(MenusUI.MenuItemButtonPrefab, currentMenu.transform);
                newMenuItem = newEntry.GetComponent<MenuItemData>();
            }
            else
            {
                newEntry = Instantiate(MenusUI.MenuItemTogglePrefab, currentMenu.transform);
                newMenuItem = newEntry.GetComponent<MenuItemToggleData>();
            }

            // The item is initialized with the root menu, and only afterward is parentMenu pointed
            // at the menu that actually holds it.
            newMenuItem.Initialize(root, menuStyle, enabled);
            newMenuItem.parentMenu = currentMenu;
            currentMenu.menuItems.Add(newMenuItem);
            newMenuItem.setAdditionalOptions(name, shortcut, tooltip, textureId, align, labelStyle, enabled);

            // Every submenu lives under PopupMenuParent and not inside its item, so popups draw on
            // top of the bars.
            newMenuPanel = Instantiate(MenusUI.MenuPanelPrefab, MenusUI.PopupMenuParent.transform);
            newMenuPanel.SetActive(false);

            MenuData newMenu = null;

            if (type == MenuItemType.Menu)
            {
                newMenu = newMenuPanel.AddComponent<MenuData>();
                newMenu.Initialize(currentMenu, menuStyle, MenuOrientation.Vertical);
            }
            else if (type == MenuItemType.ToggleMenu)
            {
                MenuToggleData newMenuToggle = newMenuPanel.AddComponent<MenuToggleData>();
                newMenuToggle.Initialize(currentMenu, labelStyle, menuStyle, MenuOrientation.Vertical);
                // The toggle menu keeps a link back to the item that carries its check state.
                newMenuToggle.menuItemToggle = newMenuItem as MenuItemToggleData;
                newMenu = newMenuToggle;
            }

            newMenuItem.SetSubMenu(newMenu);

            if (type == MenuItemType.Menu)
            {
                // For a plain submenu, a click only opens it. No command is sent.
                newEntry.GetComponent<Button>().onClick.AddListener(() => {
                    openMenu(newMenu, MenuEventType.Click);
                });
            }
            else // Only other menu item type.
            {
                MenuItemToggleData toggleMenu = (MenuItemToggleData)newMenuItem;
                newEntry.GetComponent<Button>().onClick.AddListener(() => {
                    // The state is flipped before sending, so the command carries the new state.
                    // bool.ToString gives "True" or "False", so turning an item named Grid on
                    // sends "Grid;True" followed by any item-specific parameters.
                    toggleMenu.setToggleState(!toggleMenu.getToggleState());
                    ((ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker)))
                        .sendCommand(newMenuItem.name + ";" + toggleMenu.getToggleState().ToString() + getMenuItemSpecificParameters(newMenuItem.name));
                    handleLocalActions(newMenuItem.name);
                    closeCurrentMenu();
                });
                // The initial state is set directly, not through a click, so building the menu
                // sends no command.
                toggleMenu.setToggleState(toggled);
            }

            // Without a following "<start>", the submenu stays empty and later entries go to the
            // same level as this item.
            if (nextToken.Equals("<start>"))
            {
                currentMenu = newMenu;
            }

            return currentMenu;

        }

        //-------------------------------------------------------------------------
        private void CreateToggleCommand(MenuStyle menuStyle, MenuData currentMenu, LabelStyle labelStyle, MenuItemAlignment align, bool enabled, bool toggled, string name, string shortcut, string tooltip, long textureId, bool showToggle)
        {
            // Same send flow as a toggle menu, but with no submenu. The check mark's visibility is
            // controlled by showToggle.
            GameObject newEntry = Instantiate(MenusUI.MenuItemTogglePrefab, currentMenu.transform);
            MenuItemToggleData newMenuItem = newEntry.GetComponent<MenuItemToggleData>();
            newMenuItem.Initialize(currentMenu, menuStyle, enabled);
            currentMenu.menuItems.Add(newMenuItem);

            newEntry.GetComponent<Button>().onClick.AddListener(() =>
            {
                // The flipped state is what gets sent, in the form name;True or name;False.
                newMenuItem.setToggleState(!newMenuItem.getToggleState());

                ((ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker)))
                .sendCommand(newMenuItem.name + ";" + newMenuItem.getToggleState().ToString() + getMenuItemSpecificParameters(newMenuItem.name));
                handleLocalActions(newMenuItem.name);
                closeCurrentMenu();
            });

            newMenuItem.setAdditionalOptions(name, shortcut, tooltip, textureId, align, labelStyle, enabled);
            newMenuItem.setShowToggle(showToggle);
            // Applied last, after the listener and options are in place. Like the toggle menu,
            // this sends nothing.
            newMenuItem.setToggleState(toggled);
        }

        //-------------------------------------------------------------------------
        private GameObject CreateMenuCommand(MenuStyle menuStyle, MenuData currentMenu, LabelStyle labelStyle, MenuItemAlignment align, bool enabled, string name, string shortcut, string tooltip, long textureId)
        {
            // Adds no click listener. Callers attach their own, as buildMenus and
            // UpdateFloatingMenuMore do.
            GameObject newEntry = Instantiate(MenusUI.MenuItemButtonPrefab, currentMenu.transform);
            MenuItemData newMenuItem = newEntry.GetComponent<MenuItemData>();
            newMenuItem.Initialize(currentMenu, menuStyle, enabled);
            currentMenu.menuItems.Add(newMenuItem);
            newMenuItem.setAdditionalOptions(name, shortcut, tooltip, textureId, align, labelStyle, enabled);
            return newEntry;
        }


        //-------------------------------------------------------------------------
        private void InitializePopupMenu(ref MenuData menu, string name)
        {
            // The popup is passed by ref so the call can fill the caller's field directly. It
            // starts hidden and is named for lookup in the hierarchy.
            GameObject menuPopup = Instantiate(MenusUI.MenuPanelPrefab, MenusUI.PopupMenuParent.transform);
            menu = menuPopup.AddComponent<MenuData>();
            menu.Initialize(null, MenuStyle.MenuFloating, MenuOrientation.Vertical);
            menuPopup.SetActive(false);
            menuPopup.name = name;
        }

        //-------------------------------------------------------------------------
        internal void openMenu(MenuData menuToOpen, MenuEventType eventType)
        {
            // Reopening the already open menu does nothing, unless it was clicked and its parent
            // is a horizontal bar. In that case the click closes the whole chain.
            if (menuToOpen == currentOpenMenu)
            {
                // Clicking a root menu item of the horizontal menu bar a second time
                // closes the open menu instead of leaving it showing.
                if (menuToOpen.parentMenu != null && menuToOpen.parentMenu.orientation == MenuOrientation.Horizontal && eventType == MenuEventType.Click) // Make sure it is the root menu.
                {
                    closeCurrentMenu();
                    return;
                }
            }
            else
            { 
                // Only switch a different menu item if it is at the current level or at a top level.
                while (currentOpenMenu != null && currentOpenMenu != menuToOpen.parentMenu && currentOpenMenu.orientation != MenuOrientation.Horizontal)
                {
                    currentOpenMenu.close();
                    currentOpenMenu = currentOpenMenu.parentMenu;
                }

                // Becomes the innermost open menu before its parent is activated, so the chain
                // stays consistent with what is on screen.
                currentOpenMenu = menuToOpen;
                menuToOpen.gameObject.SetActive(true);
                menuToOpen.ActivateImmediateParentMenu();
            }
        }

        //-------------------------------------------------------------------------
        public void closeCurrentMenu()
        {
            // Closes from the innermost popup upward. A horizontal bar stops the walk and is never
            // closed itself.
            while (currentOpenMenu != null && currentOpenMenu.orientation != MenuOrientation.Horizontal)
            {
                currentOpenMenu.close();
                currentOpenMenu = currentOpenMenu.parentMenu;
            }

            // Cleared even when the walk stopped at a bar, so isAnyMenuOpen then reports false.
            currentOpenMenu = null;
        }

        //-------------------------------------------------------------------------
        public void closeCurrentMenuIfMouseNotOver()
        {
            if (currentOpenMenu != null)
            {
                RectTransform rect = currentOpenMenu.GetComponent<RectTransform>();
                // The screen-space mouse position is turned into the menu's local space so it can
                // be tested against its rect. Only the innermost open menu is tested.
                Vector2 lp = rect.InverseTransformPoint(Input.mousePosition);

                if (!rect.rect.Contains(lp))
                {
                    closeCurrentMenu();
                }
            }
        }

        //-------------------------------------------------------------------------
        public void closeChildMenuOnlyIfMouseNotOver()
        {
            if (currentOpenMenu != null)
            {
                RectTransform rect = currentOpenMenu.GetComponent<RectTransform>();
                Vector2 lp = rect.InverseTransformPoint(Input.mousePosition);

                if (!rect.rect.Contains(lp))
                {
                    // Closes just one level. currentOpenMenu then points at the parent, which may
                    // be a horizontal bar and is not null.
                    currentOpenMenu.close();
                    currentOpenMenu = currentOpenMenu.parentMenu;
                }
            }
        }

        //-------------------------------------------------------------------------
        public bool isAnyMenuOpen()
        {
            return currentOpenMenu != null;
        }

        //*************************************************************************
        // Functions - Private - Menus
        //*************************************************************************

        //-------------------------------------------------------------------------
        private bool hasToken(string value, string[] subTokens)
        {
            bool foundToken = false;
            // A linear scan over the array that stops at the first exact, case-sensitive match.
            for (int i = subTokens.Length - 1; i >= 0; i--)
            {
                if (value.Equals(subTokens[i]))
                {
                    foundToken = true;
                    break;
                }
            }
            return foundToken;
        }

        //-------------------------------------------------------------------------
        private string getMenuItemSpecificParameters(string name)
        {
            string cameraParams = "";

            // These render commands also carry a camera pose. Only exact name matches qualify.
            if (name.Equals("ICErender Photo") ||
                name.Equals("ICErender Auto") ||
                name.Equals("Photo Preview (320x240)") ||
                name.Equals("Small (640x480)") ||
                name.Equals("Medium (1280x720)") ||
                name.Equals("Large (1920x1080)") ||
                name.Equals("Custom..."))
            {
                GameObject mainCamera = ClientChooser.getMainCamera();

                // Append the camera's information to the command.
                // Change positions to be relative to ICE.
                Vector3 position = mainCamera.transform.position; // World space position of the camera.
                Vector3 forward = mainCamera.transform.forward;
                Vector3 up = mainCamera.transform.up;

                GameObject iceRoot = EntityManager.Instance.getIceEntitiesRootObject(); // The ICE Root

                // The pose is expressed in the local space of the entities root object, so the
                // receiver gets coordinates independent of where that object sits in the scene.
                position = iceRoot.transform.InverseTransformPoint(position);
                forward = iceRoot.transform.InverseTransformDirection(forward);
                up = iceRoot.transform.InverseTransformDirection(up);

                cameraParams += ";";
                cameraParams = cameraParams + vecToString("pos", position) + ";";
                cameraParams = cameraParams + vecToString("forward", forward) + ";";
                cameraParams = cameraParams + vecToString("up", up) + ";";
                // InvariantCulture keeps '.' as the decimal mark, whatever the machine locale, so
                // the values split cleanly on ';' and ','.
                cameraParams = cameraParams + "fov=" + mainCamera.GetComponent<Camera>().fieldOfView.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";";
                cameraParams = cameraParams + "width=" + Screen.width + ";";
                // The height excludes the menu UI, matching the shrunken camera viewport. A full
                // result looks like
                // ";pos=1.5,2,-3;forward=0,0,1;up=0,1,0;fov=60;width=1920;height=960;".
                cameraParams = cameraParams + "height=" + ClientChooser.getScreenHeightWithoutUI() + ";";
            }
            else if (name.StartsWith("Export video"))
            {
                cameraParams += ";";

                // The flags come from substrings of the item name. Any name without "1080p" falls
                // back to "_720p".
                if (name.Contains("YouTube"))
                {
                    cameraParams = cameraParams + "toYouTube=" + "true" + ";";
                }
                else
                {
                    cameraParams = cameraParams + "toYouTube=" + "false" + ";";
                }
                if (name.Contains("1080p"))
                {
                    cameraParams = cameraParams + "res=" + "_1080p" + ";";
                }
                else
                {
                    cameraParams = cameraParams + "res=" + "_720p" + ";";
                }
            }

            // Empty for all other names, so the command sent is just the item name, or name;state
            // for toggles.
            return cameraParams;
        }

        //-------------------------------------------------------------------------
        private void handleLocalActions(string name)
        {
        }

        //-------------------------------------------------------------------------
        public static Vector2 GetMainGameViewSize()
        {
            // Looks the type up by its assembly-qualified name and calls a non-public static
            // method through reflection, unboxing the result to Vector2.
            System.Type T = System.Type.GetType("UnityEditor.GameView,UnityEditor");
            System.Reflection.MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            System.Object Res = GetSizeOfMainGameView.Invoke(null, null);
            return (Vector2)Res;
        }

        //*************************************************************************
        // Functions - Public - User Interface
        //*************************************************************************

        internal void updateMenuItem(string value)
        {
            // called from remote command. 

            if (!ClientChooser.isWindowedClient())
                return;

            // Fields are key=value pairs separated by ';'. command names the target item, and
            // every other known key adds one update in the order given.
            string[] entries = value.Split(';');

            string command = "";
            List<UpdateMenuItemData> updateTypes = new List<UpdateMenuItemData>();
            List<object> updateValues = new List<object>();
            for (int i = 0; i < entries.Length; i++)
            {
                string[] values = entries[i].Split('=');

                // Fields without '=' are skipped. A value holding a further '=' keeps only the
                // part before it.
                if (values.Length >= 2)
                {
                    if (values[0].Equals("command"))
                    {
                        command = values[1];
                    }
                    else if (values[0].Equals("toggle"))
                    {
                        updateTypes.Add(UpdateMenuItemData.Toggle);
                        updateValues.Add(bool.Parse(values[1]));
                    }
                    else if (values[0].Equals("text"))
                    {
                        updateTypes.Add(UpdateMenuItemData.Text);
                        updateValues.Add(values[1]);
                    }
                    else if (values[0].Equals("tooltip"))
                    {
                        updateTypes.Add(UpdateMenuItemData.Tooltip);
                        updateValues.Add(values[1]);
                    }
                    else if (values[0].Equals("rebuildMenu"))
                    {
                        updateTypes.Add(UpdateMenuItemData.RebuildMenu);
                        // Takes the rest of the whole string after the first "rebuildMenu=". 12 is
                        // the length of that key and its '=', and the break stops parsing, so the
                        // menu string can hold its own ';' separators.
                        string commandLineForRebuild = value.Substring(value.IndexOf("rebuildMenu") + 12);
                        updateValues.Add(commandLineForRebuild);
                        break;
                    }
                    else if (values[0].Equals("enable"))
                    {
                        updateTypes.Add(UpdateMenuItemData.Enable);
                        updateValues.Add(bool.Parse(values[1]));
                    }
                    else if (values[0].Equals("texture"))
                    {
                        updateTypes.Add(UpdateMenuItemData.Texture);
                        updateValues.Add(long.Parse(values[1]));
                    }
                }
            }

            // Each update is offered to every root menu in turn. It is up to
            // MenuData.updateMenuItem to find the item named by command; with no roots built,
            // nothing happens.
            if (updateTypes.Count > 0)
            {
                for (int updateIndex = 0; updateIndex < updateTypes.Count; updateIndex++)
                {
                    for (int rootIndex = 0; rootIndex < rootMenus.Count; rootIndex++)
                    {
                        rootMenus[rootIndex].updateMenuItem(command, updateTypes[updateIndex], updateValues[updateIndex]);
                    }
                }
            }
        }

        //-------------------------------------------------------------------------
        internal void SetCameraFilterWarningVisibility(string value)
        {
            if (MenusUI != null && MenusUI.FilterWarning != null && value != null)
            { 
                // Only the exact lowercase "true" shows the warning, so "True" or any other text
                // hides it. A null value leaves the warning as it is.
                MenusUI.FilterWarning.SetActive(value.Equals("true"));
            }
        }

        //-------------------------------------------------------------------------
        public void CloseCameraFilterWarning()
        {
            if (MenusUI != null && MenusUI.FilterWarning != null)
            {
                MenusUI.FilterWarning.SetActive(false);
            }
        }

        //-------------------------------------------------------------------------
        private static string vecToString(string name, Vector3 vec)
        {
            // Produces name=x,y,z with invariant decimals. For example, vecToString("up", (0, 1,
            // 0)) gives "up=0,1,0".
            return name + "=" + vec.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vec.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + vec.z.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        //*************************************************************************
        // Functions - Public - User Interface
        //*************************************************************************

        //-------------------------------------------------------------------------
        public void OpenMenuButtonClicked()
        {
            // The state change itself is handled by ApplicationUIState. This only requests the
            // running-with-menu state.
            ApplicationUIState.setUIState(UIState.RunningWithMenu);
        }

        //-------------------------------------------------------------------------
        public void OnBeginDrag(BaseEventData arg0)
        {
            // Locks camera movement while a UI element is dragged, so the drag does not also move
            // the view. OnEndDrag must follow to unlock it.
            UserInteractionManager.Instance.LockCameraMovement();
        }

        //-------------------------------------------------------------------------
        public void OnEndDrag(BaseEventData data)
        {
            // Releases the lock taken in OnBeginDrag.
            UserInteractionManager.Instance.UnlockCameraMovement();
        }
    }
}

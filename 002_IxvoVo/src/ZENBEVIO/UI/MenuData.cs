/*
 * Lays out one menu, either a horizontal bar or a vertical drop-down, from the MenuItemData
 * components in menuItems. calculateDimensions measures every item first, which also lays out
 * their submenus, and then SetPosition places the items. Each item in turn positions its own
 * submenu, so one pass walks the whole tree. Commands from updateMenuItem flow down the same tree,
 * matched by GameObject name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZENBEVIO.UI {
    public class MenuData : MonoBehaviour
    {
        private const int PADDING = 0;
        public const int BORDER_SIZE = 4;
        private MenuStyle style;
        internal float longestChildWidth;
        internal float rightJustifyBuffer;
        /// <summary>
        /// Width at the last layout, so calculateDimensions(false) skips all work until the
        /// RectTransform has been resized.
        /// </summary>
        private float oldWidth;
        internal bool needToCalcLongestChildWidth = true;
        internal List<MenuItemData> menuItems = new List<MenuItemData>();
        internal MenuData parentMenu;
        /// <summary>
        /// Row whose submenu this menu is, set by MenuItemData.SetSubMenu. It is deactivated on
        /// close and re-highlighted by ActivateImmediateParentMenu.
        /// </summary>
        internal MenuItemData immediateParentMenu;
        public MenuOrientation orientation { get; private set; }

        internal virtual void Initialize(MenuData parentMenu, MenuStyle style, MenuOrientation orientation) {
            this.style = style;
            this.orientation = orientation;
            this.parentMenu = parentMenu;
        }

        /// <summary>
        /// Returns true only when a pass ran. Items are measured before SetPosition because the
        /// layout reads their sizes, and the menu is re-placed at its own current anchoredPosition.
        /// </summary>
        internal bool calculateDimensions(bool forceRecalculate=true) {
            RectTransform r = GetComponent<RectTransform>();
            if (r.rect.width != oldWidth || forceRecalculate)
            {
                for (int i = 0; i < menuItems.Count; i++)
                {
                    menuItems[i].calculateDimensions();
                }
                SetPosition(r.anchoredPosition.x, r.anchoredPosition.y);
                oldWidth = r.rect.width;
                return true;
            }
            return false;
        }

        /// <summary>
        /// x and y are only read for vertical menus; a horizontal bar keeps its place and only
        /// arranges its items.
        /// </summary>
        internal void SetPosition(float x, float y)
        {
            RectTransform r = GetComponent<RectTransform>();
            if (orientation == MenuOrientation.Horizontal)
            {
                float xPos = 0;
                float rightJustifyXPos = r.rect.width - rightJustifyBuffer;
                for (int i = 0; i < menuItems.Count; i++)
                {
                    if (!menuItems[i].rightJustified)
                    {
                        // Centres the item in the bar, negated because y grows downward: a bar 30
                        // high and an item 20 high give -5.
                        float yPos = (r.rect.height - menuItems[i].height) / 2;
                        menuItems[i].SetPosition(xPos, -1 * yPos);

                        xPos += menuItems[i].width + PADDING;

                    }
                }
                for (int i = menuItems.Count - 1; i >= 0; i--)
                {
                    if (menuItems[i].rightJustified)
                    {
                        float yPos = (r.rect.height - menuItems[i].height) / 2;
                        rightJustifyXPos = rightJustifyXPos - (menuItems[i].width + PADDING);
                        menuItems[i].SetPosition(rightJustifyXPos, -1 * yPos);
                    }
                }
                // On overlap the right-justified group is shifted right so it starts where the
                // left group ends. Example: width 500, buffer 0, left items end at 400, one right
                // item 150 wide: first placed at 350, diff is 50, so it is re-placed at 400.
                if (rightJustifyXPos < xPos)
                {
                    float diff = xPos - rightJustifyXPos;
                    rightJustifyXPos = r.rect.width - rightJustifyBuffer;
                    for (int i = menuItems.Count - 1; i >= 0; i--)
                    {
                        if (menuItems[i].rightJustified)
                        {
                            float yPos = (r.rect.height - menuItems[i].height) / 2;
                            rightJustifyXPos = rightJustifyXPos - (menuItems[i].width + PADDING);
                            menuItems[i].SetPosition(rightJustifyXPos + diff, -1 * yPos);
                        }
                    }
                }
            }
            else if (orientation == MenuOrientation.Vertical)
            {
                // The extra 8 is a BORDER_SIZE margin on each side, matching the items' inset of 4
                // and their width of menuWidth - 8 below.
                float menuWidth = getLongestChildWidth() + 8;
                float menuHeight = 8;
                for (int i = 0; i < menuItems.Count; i++)
                {
                    menuHeight += menuItems[i].height;
                }
                r.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, menuWidth);
                r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, menuHeight);

                // y is a top-anchored offset, so the bottom edge is y - menuHeight; when that
                // passes -Screen.height the menu is moved up.
                if (y - menuHeight < -Screen.height)
                {
                    if (y + menuHeight > 0)
                    {
                        y = -Screen.height + menuHeight;
                    }
                    else
                    { 
                        y = y + menuHeight - 30; 
                    }
                }
                // Past the right edge, a top-level menu or one under a bar is pinned to the screen
                // edge (Screen.width 1024 and width 120 give 904). A submenu of a vertical menu
                // opens left of its parent instead.
                if (x + menuWidth > Screen.width)
                {
                    if (parentMenu == null || parentMenu.orientation == MenuOrientation.Horizontal)
                    {
                        x = Screen.width - menuWidth;
                    }
                    else
                    {
                        x = parentMenu.transform.position.x - menuWidth;
                    }
                }
                r.anchoredPosition = new Vector2(x, y);
                float menuItemY = -4;
                for (int i = 0; i < menuItems.Count; i++)
                {
                    menuItems[i].GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, menuWidth - 8);
                    menuItems[i].SetPosition(BORDER_SIZE, menuItemY);
                    menuItemY -= menuItems[i].height;
                }
            }
            else
            {
                Debug.Log("Unknown Menu Orientation. Please add a case for " + orientation);
            }
        }

        internal void SetImmediateParentMenu(MenuItemData menuItemData)
        {
            immediateParentMenu = menuItemData;
        }

        /// <summary>
        /// Clears highlight and tooltip on each item and on the opening row, then hides this menu;
        /// open submenus are not closed here.
        /// </summary>
        internal void close() {
            if (menuItems != null) {
                for (int i = 0; i < menuItems.Count; i++) {
                    if (menuItems[i] != null)
                    {
                        menuItems[i].ParentMenuClosing();
                    }
                }
            }
            if (immediateParentMenu != null)
            {
                immediateParentMenu.Deactivate();
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// True when otherMenu is any ancestor reached through parentMenu; a menu with no parent is
        /// a child of nothing.
        /// </summary>
        internal bool isChildOf(MenuData otherMenu)
        {
            if (parentMenu == null)
            {
                return false;
            }
            if (parentMenu == otherMenu)
            {
                return true;
            }
            return parentMenu.isChildOf(otherMenu);
        }

        /// <summary>
        /// A RebuildMenu command naming this menu rebuilds it and stops. Anything else goes to
        /// every item, which handles it on a name match or forwards it to its submenu, so commands
        /// reach the whole tree.
        /// </summary>
        internal virtual void updateMenuItem(string command, UpdateMenuItemData dataType, System.Object data) {
            if (dataType == UpdateMenuItemData.RebuildMenu && command.Equals(gameObject.name)) {
                rebuild(data);
                return;
            }
            for (int i = 0; i < menuItems.Count; i++) {
                menuItems[i].updateMenuItem(command, dataType, data);
            }
        }

        /// <summary>
        /// Old items are unparented and destroyed before DesktopUI refills this menu from data,
        /// which must be a string for the cast.
        /// </summary>
        internal virtual void rebuild(System.Object data) {
            for (int i = 0; i < menuItems.Count; i++)
            {
                menuItems[i].remove();
            }
            menuItems.Clear();

            DesktopUI.Instance.buildMenus((string)data, style, this);
        }

        /// <summary>
        /// Widest item and widest shortcut are picked separately, so they may come from different
        /// rows: items 80/20 and 60/40 (width/shortcut) give 80 + 40 = 120.
        /// </summary>
        private float getLongestChildWidth() {
            float childWidth = 0;
            float longestShortcutWidth = 0;
            for (int i = 0; i < menuItems.Count; i++) {
                if (menuItems[i].width > childWidth) {
                    childWidth = menuItems[i].width;
                }
                if (menuItems[i].shortcutWidth > longestShortcutWidth) {
                    longestShortcutWidth = menuItems[i].shortcutWidth;
                }
            }
            return childWidth + longestShortcutWidth ;
        }

        /// <summary>
        /// Highlights the opening row; that row's Activate then climbs on through its own parent
        /// menu.
        /// </summary>
        internal void ActivateImmediateParentMenu()
        {
            if (immediateParentMenu != null)
            {
                MenuItemData item = immediateParentMenu.GetComponent<MenuItemData>();
                if (item != null)
                {
                    item.Activate();
                }
            }
        }
    }
}

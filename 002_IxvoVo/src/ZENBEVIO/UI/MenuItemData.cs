/*
 * Drives one row of a menu: label, shortcut text, optional icon, tooltip and optional submenu. The
 * owning menu calls Initialize, then setAdditionalOptions and SetSubMenu, and later
 * calculateDimensions and SetPosition during its layout pass; both of those recurse into the
 * submenu. Pointer events highlight the row and its chain of parent rows and ask DesktopUI to open
 * or close submenus. The GameObject name set in setAdditionalOptions is the key updateMenuItem
 * matches commands against, and icons arrive asynchronously through updateSprite.
 */
using IxvoVo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZENBEVIO.UI {
    internal class MenuItemData : MonoBehaviour, SpriteRequester
    {
        public Text label;
        public Text shortcutLabel;
        protected Color EnabledColor = Color.black;
        protected static readonly Color ImageDisabledColor = new Color(1f, 1f, 1f, 0.5f);
        protected static readonly Color TextDisabledColor = new Color(0.686f, 0.627f, 0.627f, 1f);

        protected static readonly int[] MenuHeights = {30, 37, 30, 0};
        /// <summary>
        /// Icon height per MenuStyle, indexed by (int)menuStyle, so every style value must fall in
        /// 0..3.
        /// </summary>
        protected static readonly int[] ICON_DIMENSION = {16, 24, 16, 16};
        public Image icon;
        public GameObject highlight;
        public Button button;
        public GameObject subMenuArrow;
        protected const int BorderPadding = 5;
        protected const int IconWithTextPadding = 5;
        protected const float TooltipDelayTime = 1.0f;
        protected static readonly Vector2 TooltipOffset = new Vector2(25, 4);

        internal float pos_x;
        internal float pos_y;
        internal float width;
        internal float shortcutWidth;
        internal float height;
        /// <summary>
        /// A disabled row shows no highlight but still forwards activation to its parent rows.
        /// </summary>
        protected bool isEnabled;
        /// <summary>
        /// Read by MenuData to pack this row at the right end of a horizontal bar.
        /// </summary>
        internal bool rightJustified = false;
        protected MenuData subMenu;
        internal MenuStyle menuStyle;
        internal LabelStyle labelStyle;
        internal MenuData parentMenu;
        private string tooltipText;
        private Tooltip tooltip;
        /// <summary>
        /// Time.time at which the tooltip should appear, or -1 when none is pending. It is set on
        /// pointer enter and cleared by Update or Deactivate.
        /// </summary>
        private float tooltipShowTime;

        public void Initialize(MenuData parentMenu, MenuStyle style, bool enabled) {
            this.parentMenu = parentMenu;
            this.menuStyle = style;
            this.isEnabled = enabled;
	        tooltipShowTime = -1;

            if (subMenuArrow != null)
            {
                subMenuArrow.SetActive(false);
            }
            if (highlight != null)
            {
                highlight.SetActive(false);
            }
        }

	    public void Update()
	    {
		    // Only becomes positive in OnPointerEnter after tooltip was checked, so tooltip is set
		    // whenever Show runs here.
		    if (tooltipShowTime > 0 && tooltipShowTime < Time.time)
		    {
			    tooltip.Show();
			    tooltipShowTime = -1;
		    }
	    }

        internal void setAdditionalOptions(string name, string shortcutText, string tooltipText, long textureId,
            MenuItemAlignment align, LabelStyle labelStyle, bool enabled) {
            if (align == MenuItemAlignment.Right)
            {
                rightJustified = true;
            }
            this.labelStyle = labelStyle;
            // The name doubles as the key updateMenuItem compares commands against, so rows
            // sharing a name all react to the same command.
            this.gameObject.name = name;
            if (labelStyle == LabelStyle.Text || labelStyle == LabelStyle.TextAndIcon)
            {
                label.text = name;
            }
            else
            {
                label.text = "";
            }
            if (labelStyle == LabelStyle.TextAndIcon) {
                label.fontSize = 11;
            }
            // White text only for plain-text rows in a horizontal bar; every other case uses
            // black.
            if (parentMenu != null && parentMenu.orientation == MenuOrientation.Horizontal && labelStyle == LabelStyle.Text) {
                EnabledColor = Color.white;
            }
            else {
                EnabledColor = Color.black;
            }
            shortcutLabel.text = shortcutText;

            this.tooltipText = tooltipText;
            // A tooltip object is created only for non-empty text and starts hidden until the
            // hover delay passes.
            if (!string.IsNullOrEmpty(this.tooltipText))
            {
                GameObject go = GameObject.Instantiate(DesktopUI.Instance.MenusUI.TooltipPrefab, DesktopUI.Instance.MenusUI.TooltipParent.transform);
                tooltip = go.GetComponent<Tooltip>();
                tooltip.SetText(this.tooltipText);
                tooltip.Hide();
            }

            this.isEnabled = enabled;
            this.button.interactable = enabled;
            updateImageColorBasedOnInteractibility();
            if (labelStyle == LabelStyle.Icon || labelStyle == LabelStyle.TextAndIcon)
            {
                // The sprite arrives later through updateSprite, which re-runs the menu layout.
                requestIcon(textureId);
            }
        }

        public void SetSubMenu(MenuData menu)
        {
            this.subMenu = menu;
            menu.SetImmediateParentMenu(this);
            // The arrow appears only in vertical menus. calculateDimensions adds width for it only
            // if this ran before the row was measured.
            if (parentMenu != null && parentMenu.orientation == MenuOrientation.Vertical)
            {
                subMenuArrow.SetActive(true);
            }
        }

        public void ParentMenuClosing() {
            Deactivate();
        }

        internal void updateImageColorBasedOnInteractibility() {
            bool enabled = this.button.interactable;
            if (labelStyle == LabelStyle.Icon || labelStyle == LabelStyle.TextAndIcon) {
                this.icon.color = enabled ? Color.white : ImageDisabledColor;
            }
            if (labelStyle == LabelStyle.Text || labelStyle == LabelStyle.TextAndIcon) {
                this.label.color = enabled ? EnabledColor : TextDisabledColor;
            }
        }

        internal void SetPosition(float x, float y)
        {
            RectTransform r = GetComponent<RectTransform>();
            r.anchoredPosition = new Vector2(x, y);
            if (subMenu!=null)
            {
                // r.position.y - Screen.height turns the row's position into the negative downward
                // offset MenuData.SetPosition expects. Under a bar the submenu opens one row
                // height lower; in a vertical menu it opens at the row's right edge, pulled back
                // by two borders, level with the row.
                if (parentMenu.orientation == MenuOrientation.Horizontal)
                {
                    subMenu.SetPosition(r.position.x, r.position.y - Screen.height - height);
                }
                else
                {
                    subMenu.SetPosition(r.position.x + r.rect.xMax - MenuData.BORDER_SIZE * 2, r.position.y-Screen.height);
                }
            }
	        if (tooltip != null)
	        {
		        tooltip.SetPosition(r.position.x + TooltipOffset.x, r.position.y - Screen.height - height - TooltipOffset.y);
	        }
        }

        protected virtual float getToggleWidth() {
            return 0;
        }

        /// <summary>
        /// The submenu is measured first so its layout is current. shortcutWidth is only refreshed
        /// for text rows, and the toggle width and the submenu arrow are added on top of the width
        /// for the label style.
        /// </summary>
        internal virtual void calculateDimensions() {
            if (subMenu != null) {
                subMenu.calculateDimensions(true);
            }
            width = 0;
            float iconWidth = 0;
            if (icon != null && icon.sprite != null) {
                // Uses the full texture width, not the sprite rectangle.
                iconWidth = icon.sprite.texture.width;
            }
            if (labelStyle == LabelStyle.None) {
                width = BorderPadding;
            } else {
                float textWidth = 0;
                if (labelStyle == LabelStyle.TextAndIcon || labelStyle == LabelStyle.Text) {
                    TextGenerator generator = new TextGenerator();
                    TextGenerationSettings settings = label.GetGenerationSettings(label.rectTransform.rect.size);
                    textWidth = generator.GetPreferredWidth(label.text, settings);
                    settings = shortcutLabel.GetGenerationSettings(shortcutLabel.rectTransform.rect.size);
                    shortcutWidth = generator.GetPreferredWidth(shortcutLabel.text, settings);
                }
                float toggleWidth = getToggleWidth();

                if (labelStyle == LabelStyle.TextAndIcon) {
                    // Example: text 60 and icon 16 give 5 + 60 + 5 + 16 + 5 + 5 = 96, and the
                    // label is inset by 5 + 16 + 10 = 31 so it sits right of the icon.
                    width = BorderPadding + textWidth + IconWithTextPadding + iconWidth + IconWithTextPadding + BorderPadding;
                    RectTransform textRect = label.GetComponent<RectTransform>();
                    textRect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, BorderPadding + iconWidth + IconWithTextPadding + IconWithTextPadding, width);
                }
                else if (labelStyle == LabelStyle.Text) {
                    RectTransform textRect = label.GetComponent<RectTransform>();
                    // Example: text 60 gives 70; a toggle row adds 30, and a submenu arrow adds 16
                    // more.
                    width = BorderPadding + textWidth + BorderPadding;
                    textRect.anchorMin = new Vector2(0, 0);
                    textRect.anchorMax = new Vector2(1, 1);
                }
                else {
                    width = BorderPadding + iconWidth + BorderPadding;
                }
                width += toggleWidth;
            }

            if (subMenuArrow != null && subMenuArrow.activeSelf)
            {
                width += 4 * MenuData.BORDER_SIZE;
            }

            RectTransform r = GetComponent<RectTransform>();
            r.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            // Icon rows get a fixed height, for example 5 + 24 + 5 = 34 for style index 1.
            // Text-only rows keep the height their RectTransform already has.
            if (labelStyle == LabelStyle.Icon || labelStyle == LabelStyle.TextAndIcon) {
                height = BorderPadding + ICON_DIMENSION[(int) menuStyle] + BorderPadding;
                r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }
            else {
                height = r.rect.height;
            }
        }

        /// <summary>
        /// A matching row handles the command and does not forward it; otherwise the command goes
        /// to the submenu. data must match the type: long for Texture, string for Text and Tooltip,
        /// bool for Enable.
        /// </summary>
        internal virtual void updateMenuItem(string command, UpdateMenuItemData dataType, System.Object data) {
            if (command.Equals(gameObject.name)) {
                if (dataType == UpdateMenuItemData.Texture) {
                    if (labelStyle == LabelStyle.Icon || labelStyle == LabelStyle.TextAndIcon) {
                        requestIcon((long) data);
                    }
                }
                else if (dataType == UpdateMenuItemData.Text) {
                    // Renaming changes the match key, so later commands must use the new name.
                    gameObject.name = (string) data;
                    this.label.text = gameObject.name;
                }
                else if (dataType == UpdateMenuItemData.Tooltip) {
                    tooltipText = (string) data;
                    if (tooltip != null) {
                        tooltip.SetText(tooltipText);
                    }
                }
                else if (dataType == UpdateMenuItemData.Enable) {
                    isEnabled = (bool) data;

                    this.button.interactable = isEnabled;
                    updateImageColorBasedOnInteractibility();
                }
            }
            else if (subMenu != null) {
                subMenu.updateMenuItem(command, dataType, data);
            }
        }

        internal void requestIcon(long textureId) {
            EntityManager.Instance.requestSprite(textureId, this, this.icon);
        }

        public void updateSprite(Sprite sprite) {
            updateIconTexture(sprite);
        }

        private void updateIconTexture(Sprite sprite) {
            this.icon.sprite = sprite;
            icon.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sprite.texture.width);
            icon.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sprite.texture.height);
            updateImageColorBasedOnInteractibility();
	        // this extra menu calc is a little extreme, but need to do so because otherwise special toggle 
	        // menu items won't be correct size for dynamically loaded menu textures (like WiFi and Salve menus)
	        DesktopUI.Instance.RecalculateMenuPositions();

		    if(parentMenu is MenuToggleData) {
				(parentMenu as MenuToggleData).refreshToggle();
			}
        }

        /// <summary>
        /// Unparenting first removes the row from its parent at once, since Destroy only takes
        /// effect at the end of the frame.
        /// </summary>
        internal void remove() {
            transform.SetParent(null);
            Destroy(this.gameObject);
        }

        public virtual void OnPointerEnter(BaseEventData e) {
            Activate();
	        if (tooltip != null)
	        {
		        tooltipShowTime = Time.time + TooltipDelayTime;
	        }
	        // Hover opens the submenu only while some menu is already open, so moving along a bar
	        // switches between menus.
	        if (subMenu != null && DesktopUI.Instance.isAnyMenuOpen()) {
                DesktopUI.Instance.openMenu(subMenu, MenuEventType.Rollover);
            }
        }

        public void Activate()
        {
            // The highlight depends on isEnabled, but the parent chain is activated either way.
            if (highlight != null && isEnabled)
            {
                highlight.SetActive(true);
            }
            ActivateParent();
        }

        public virtual void OnPointerExit(BaseEventData e) {
            Deactivate();
            // Only rows with a submenu inside a vertical menu ask DesktopUI to close the child
            // when the pointer has left.
            if (subMenu != null && parentMenu != null && parentMenu.orientation == MenuOrientation.Vertical)
            {
                DesktopUI.Instance.closeChildMenuOnlyIfMouseNotOver();
            }
        }

        public void Deactivate()
        {
            if (highlight != null)
            {
                highlight.SetActive(false);
            }
            if (tooltip != null)
            {
                tooltip.Hide();
                tooltipShowTime = -1;
            }
        }

        /// <summary>
        /// Highlights the row that opened the parent menu, plus any row component on the parent
        /// menu's own GameObject; each of these continues upward.
        /// </summary>
        internal void ActivateParent()
        {
            if (parentMenu != null)
            {
                parentMenu.ActivateImmediateParentMenu();
                MenuItemData item = parentMenu.GetComponent<MenuItemData>();
                if (item!=null)
                {
                    item.Activate();
                }
            }
        }
    }
}

/*
 * Extends a menu row with an on/off state. The state is shown as on/off marks, as a background
 * highlight or, for icon rows, as the icon of one of two submenu entries. The state can be set at
 * any time, but visuals are only applied after the first calculateDimensions, which sets
 * setupComplete and replays the stored state.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZENBEVIO.UI {
    internal class MenuItemToggleData : MenuItemData {

        public GameObject ToggleOnObject;
        public GameObject ToggleOffObject;
        public GameObject ToggleBackground;
        /// <summary>
        /// When false, text rows show the state through the background instead of through the
        /// marks.
        /// </summary>
        bool showToggle = true;
        bool toggleState = false;
        bool setupComplete = false;

        internal override void updateMenuItem(string command, UpdateMenuItemData dataType, System.Object data) {
            // The base call handles the other command types and forwards non-matching commands to
            // the submenu.
            if (dataType == UpdateMenuItemData.Toggle && command.Equals(gameObject.name)) {
                setToggleState((bool)data);
            }
            base.updateMenuItem(command, dataType, data);
        }

        public void setShowToggle(bool showToggle) {
            this.showToggle = showToggle;
        }

        public void setToggleState(bool newState) {
            this.toggleState = newState;
            // Before the first measurement only the value is kept.
            if (!setupComplete) {
                return;
            }

            if (labelStyle == LabelStyle.Text || labelStyle == LabelStyle.TextAndIcon) {
                if (showToggle) {
                    ToggleOnObject.SetActive(toggleState);
                    ToggleOffObject.SetActive(!toggleState);

                    if (labelStyle == LabelStyle.TextAndIcon) {
                        RectTransform iconRectTransform = icon.GetComponent<RectTransform>();
                        // Shifts icon and label right by the 30-unit toggle width so the marks
                        // have room on the left.
                        iconRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, getToggleWidth(), iconRectTransform.rect.width);

                        RectTransform labelRectTransform = label.GetComponent<RectTransform>();
                        labelRectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, getToggleWidth() + iconRectTransform.rect.width, labelRectTransform.rect.width);
                    }
                }
                else {
                    ToggleOnObject.SetActive(false);
                    ToggleOffObject.SetActive(false);
                    ToggleBackground.SetActive(toggleState);
                }
            }
            else if (labelStyle == LabelStyle.Icon) {
                ToggleOnObject.SetActive(false);
                ToggleOffObject.SetActive(false);

                // With at least two submenu entries, the icon mirrors entry 0 when on and entry 1
                // when off; otherwise the background shows the state.
                if (subMenu != null && subMenu.menuItems.Count >= 2) {
                    if (toggleState) {
                        icon.sprite = subMenu.menuItems[0].icon.sprite;
                    }
                    else {
                        icon.sprite = subMenu.menuItems[1].icon.sprite;
                    }
                }
                else {
                    ToggleBackground.SetActive(toggleState);
                }

            }
        }

        internal override void calculateDimensions() {
            base.calculateDimensions();
            setupComplete = true;
            setToggleState(toggleState);
        }

        public bool getToggleState() {
            return toggleState;
        }

        /// <summary>
        /// Room for the marks, added to the row width by the base calculateDimensions; icon rows
        /// reserve none.
        /// </summary>
        protected override float getToggleWidth() {
            if (this.labelStyle == LabelStyle.Icon) {
                return 0;
            }
            return 30f;
        }

        public override void OnPointerEnter(BaseEventData e)
        {
            base.OnPointerEnter(e);
            // Unlike the base row, an enabled toggle row opens its submenu on hover even when no
            // menu is open.
            if (subMenu != null && isEnabled)
            {
                DesktopUI.Instance.openMenu(subMenu, MenuEventType.Rollover);
            }
        }

        public override void OnPointerExit(BaseEventData e)
        {
            base.OnPointerExit(e);
            if (subMenu != null && isEnabled)
            {
                DesktopUI.Instance.closeCurrentMenuIfMouseNotOver();
            }
        }

        internal void refreshToggle() {
            setToggleState(toggleState);
        }

    }
}

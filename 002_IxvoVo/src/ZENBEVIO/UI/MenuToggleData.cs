/*
 * A menu that passes Toggle commands carrying its own GameObject name to its menuItemToggle row,
 * and re-applies that row's state on request. menuItemToggle must be assigned before either
 * happens.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZENBEVIO.UI
{
    class MenuToggleData : MenuData
    {
        private LabelStyle labelStyle;
        internal MenuItemToggleData menuItemToggle;

        internal virtual void Initialize(MenuData parentMenu, LabelStyle labelStyle, MenuStyle style, MenuOrientation orientation) {
            this.labelStyle = labelStyle;
            base.Initialize(parentMenu, style, orientation);
        }

        internal override void updateMenuItem(string command, UpdateMenuItemData dataType, System.Object data) {
            if (dataType == UpdateMenuItemData.Toggle && command.Equals(gameObject.name)) {
                menuItemToggle.setToggleState((bool)data);
            }
            base.updateMenuItem(command, dataType, data);
        }

        /// <summary>
        /// Called from MenuItemData when a row of this menu receives its sprite.
        /// </summary>
        internal void refreshToggle() {
            menuItemToggle.refreshToggle();
        }
    }
}

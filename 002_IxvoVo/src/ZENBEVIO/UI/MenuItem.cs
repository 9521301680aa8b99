/*
 * Menu item kinds, alignments, and the parts of an item that an update can target.
 */
namespace ZENBEVIO.UI
{
	public enum MenuItemType
	{
		Menu,
		Command,
		ToggleCommand,
		ToggleMenu,
	}
	
	public enum MenuItemAlignment
	{
		Left,
		Right
	}

	public enum UpdateMenuItemData
	{
		Toggle,
		Text,
		RebuildMenu,
		Enable,
		Texture,
		Tooltip
	}
}

/*
 * Menu event kinds, orientations, menu styles and label styles; in each enum, the first member is
 * ordinal 0 and the default value.
 */
using UnityEngine;

namespace ZENBEVIO.UI
{
	public enum MenuEventType
	{
		Click,
		Rollover
	}

	public enum MenuOrientation
	{
		Horizontal,
		Vertical
	}

	public enum MenuStyle
	{
		Menus,
		MenuBarLarge,
		MenuBarSmall,
		MenuFloating
	}
	
	public enum LabelStyle
	{
		None,
		Text,
		Icon,
		TextAndIcon
	}
}

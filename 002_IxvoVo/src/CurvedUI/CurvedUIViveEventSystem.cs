/*
 * Delegates and an argument struct for controller input events; ViveInputArgs carries the
 * controller index, button pressure and touchpad axis, and ViveEvent passes only the sender.
 */
using UnityEngine;

	namespace CurvedUI
	{
		public delegate void ViveInputEvent(object sender, ViveInputArgs e);
		public delegate void ViveEvent(object sender);

		public struct ViveInputArgs
		{
			public uint controllerIndex;
			public float buttonPressure;
			public Vector2 touchpadAxis;
		}
	}

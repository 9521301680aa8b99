/*
 * On-screen joystick that moves the virtual navigation transform at a steady rate while dragged.
 * Update maps the latest pointer position into a deflection inside the unit circle and places the
 * cap and shadow icons there. Each frame it translates along the camera's flattened forward and
 * right axes, or turns about the vertical axis instead of strafing when HorizontalAxisRotates is
 * set. OnEndDrag recentres the icons and stops movement.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class TranslationJoystick : MonoBehaviour
{
	public float TranslationMetresPerSecond = 7.5f;
	public float RotationDegreesPerSecond = 90.0f;
	public float JoystickCapVerticalOffset = 50.0f;

	public Image TranslationJoystickCapIcon;
	public Image TranslationJoystickCapShadowIcon;

	public bool HorizontalAxisRotates;


	private bool currentlyTranslating = false;
	private Vector2 touchPosition;

	private Transform virtualNavigationTransformObject;


	protected void Start()
	{
		// Get the VirtualCameraTransformObject.
		Transform cameraTransformObject = ClientChooser.getMainCamera().transform;
		while (cameraTransformObject != null)
		{
			if (cameraTransformObject.name.Equals("Virtual Camera Transform"))
				break;
			cameraTransformObject = cameraTransformObject.parent;
		}
		virtualNavigationTransformObject = cameraTransformObject;
	}


	protected void Update()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		RectTransformUtility.PixelAdjustRect(rectTransform, GetComponentInParent<Canvas>());

		if (currentlyTranslating)
		{
			// Pointer position relative to the rect's left edge, over its width, gives 0 to 1
			// across it: with width 200, xMin -100, the transform at x 500 and scale 1, a touch at
			// 600 gives 1.
			float touchX = ((touchPosition.x - transform.position.x) / transform.lossyScale.x  - rectTransform.rect.xMin) / rectTransform.rect.width;
			float touchY = ((touchPosition.y - transform.position.y) / transform.lossyScale.y - rectTransform.rect.yMin) / rectTransform.rect.height;

			// Set the joystick cap icons' positions.
			touchX = 2.0f * touchX - 1.0f;
			// Values are mapped to -1..1 around the centre, then vectors past the unit circle are
			// shortened, so a corner touch of (1, 1) becomes about (0.71, 0.71).
			touchY = 2.0f * touchY - 1.0f;
			Vector2 joystickPosition = new Vector2(touchX, touchY);
			if (joystickPosition.magnitude > 1.0f)
				joystickPosition = joystickPosition / joystickPosition.magnitude;
			// Both axes scale by half the width, and only the cap is raised by the vertical
			// offset, so the shadow sits under it.
			TranslationJoystickCapIcon.GetComponent<RectTransform>().localPosition = joystickPosition * rectTransform.rect.width / 2.0f + new Vector2(0.0f, JoystickCapVerticalOffset);
			TranslationJoystickCapShadowIcon.GetComponent<RectTransform>().localPosition = joystickPosition * rectTransform.rect.width / 2.0f;

			// Get new movement vector.
			GameObject cameraObject = ClientChooser.getMainCamera();

			// Get the camera's right vector, ignoring any vertical component.
			Vector3 cameraRight = cameraObject.transform.right;
			cameraRight.y = 0.0f;
			cameraRight.Normalize();

			// Zeroing right leaves the x deflection to be used only for rotation, below.
			if (HorizontalAxisRotates)
				cameraRight = Vector3.zero;

			// Get the camera's forward vector, ignoring any vertical component. When we're upside-down, the forward vector needs to be inverted.
			Vector3 cameraForward = cameraObject.transform.forward;
			if (cameraObject.transform.up.y < 0.0f)
				cameraForward = -cameraForward;
			cameraForward.y = 0.0f;
			cameraForward.Normalize();

			// Use those as the translation and movement vectors.
			Vector3 movementVector = (joystickPosition.x * cameraRight + joystickPosition.y * cameraForward) * TranslationMetresPerSecond * Time.deltaTime;
			virtualNavigationTransformObject.Translate(movementVector, Space.World);

			if (HorizontalAxisRotates)
			{
				float rotationAmount = joystickPosition.x * RotationDegreesPerSecond * Time.deltaTime;
				virtualNavigationTransformObject.RotateAround(virtualNavigationTransformObject.position, Vector3.up, rotationAmount);
			}
		}
	}


	public void OnBeginDrag()
	{
		currentlyTranslating = true;
		TranslationJoystickCapShadowIcon.enabled = true;
	}


	public void OnEndDrag()
	{
		currentlyTranslating = false;
		TranslationJoystickCapIcon.GetComponent<RectTransform>().localPosition = Vector2.zero;
		TranslationJoystickCapShadowIcon.GetComponent<RectTransform>().localPosition = Vector2.zero;
		TranslationJoystickCapShadowIcon.enabled = false;
	}


	public void OnDrag(BaseEventData eventData)
	{
		PointerEventData eventPointerData = eventData as PointerEventData;
			
		touchPosition = eventPointerData.position;
	}
}

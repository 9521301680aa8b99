/*
 * Drag joystick that turns or slides the virtual navigation transform by how far the pointer has
 * moved horizontally since the drag began. OnBeginDrag records the starting pointer and pose,
 * OnDrag updates the pointer, and Update reapplies the start pose plus the offset each frame until
 * OnEndDrag. Start must find the navigation transform before any drag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;


public class RotationJoystick : MonoBehaviour
{
	public float RotationDegreesPerScreenWidth = 200.0f;
	public float TranslationMetresPerScreenWidth = 4.0f;

	public bool HorizontalAxisRotates = true;


	private bool currentlyRotating = false;
	private Vector2 touchPosition;
	private Vector2 dragOrigin;
	private Quaternion dragOriginOrientation;
	private Vector3 dragOriginPosition;

	private Transform virtualNavigationTransformObject;


	protected void Start()
	{
		// Get the VirtualCameraTransformObject.
		Transform cameraTransformObject = ClientChooser.getMainCamera().transform;
		// Walks up from the main camera through its parents, and if no ancestor has this name the
		// field ends up null.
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

		if (currentlyRotating)
		{
			if (HorizontalAxisRotates)
			{
				// Pixel offset over lossy scale gives rect units, and dividing by width gives
				// screen-widths: scale 1, width 400 and a 100 pixel drag give 0.25, which is 50
				// degrees at the default rate.
				float touchX = ((touchPosition.x - dragOrigin.x) / transform.lossyScale.x) / rectTransform.rect.width;

				float horizontalRotation = touchX * RotationDegreesPerScreenWidth;

				// Resetting to the start orientation first keeps the rotation tied to the drag
				// offset instead of adding up every frame.
				virtualNavigationTransformObject.rotation = dragOriginOrientation;
				virtualNavigationTransformObject.RotateAround(virtualNavigationTransformObject.position, Vector3.up, horizontalRotation);
			}
			else
			{
				float touchX = ((touchPosition.x - dragOrigin.x) / transform.lossyScale.x) / rectTransform.rect.width;

				Vector3 cameraRight = ClientChooser.getMainCamera().transform.right;
				cameraRight.y = 0.0f;

				Vector3 movementVector = touchX * TranslationMetresPerScreenWidth * cameraRight;

				virtualNavigationTransformObject.position = dragOriginPosition;
				virtualNavigationTransformObject.Translate(movementVector, Space.World);
			}
		}
	}


	public void OnBeginDrag(BaseEventData eventData)
	{
		PointerEventData eventPointerData = eventData as PointerEventData;
			
		dragOrigin = eventPointerData.position;
		touchPosition = eventPointerData.position;
		dragOriginOrientation = virtualNavigationTransformObject.rotation;
		dragOriginPosition = virtualNavigationTransformObject.position;

		currentlyRotating = true;
	}


	public void OnEndDrag()
	{
		currentlyRotating = false;
	}


	public void OnDrag(BaseEventData eventData)
	{
		PointerEventData eventPointerData = eventData as PointerEventData;

		touchPosition = eventPointerData.position;
	}
}

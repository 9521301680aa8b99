/*
 * Shows and hides the navigation joystick panel and switches between two navigation styles by
 * flipping which joystick's horizontal axis rotates. Start fills any unset button fields by child
 * name and then applies the current style.
 */
using UnityEngine;
using UnityEngine.UI;

public class VirtualNavigationUIActions : MonoBehaviour
{
	public GameObject offButton;
	public GameObject onButton;
	public GameObject navigationStyleToggleButton;

	private bool iceStyleNavigation;


	public void Start()
	{
		if (offButton == null)
			offButton = gameObject.transform.Find("Off Button").gameObject;
		if (onButton == null)
			onButton = gameObject.transform.Find("On Button").gameObject;
		if (navigationStyleToggleButton == null)
			navigationStyleToggleButton = gameObject.transform.Find("Navigation Style Toggle Button").gameObject;

		UpdateNavigationStyleEffects();
	}


	public void Show()
	{
		gameObject.SetActive(true);
	}


	public void Hide()
	{
		gameObject.SetActive(false);
	}


	public void ShowJoysticks()
	{
		// Passing true finds the joysticks even while they are inactive, which the hidden state
		// needs.
		GetComponentInChildren<TranslationJoystick>(true).gameObject.SetActive(true);
		GetComponentInChildren<RotationJoystick>(true).gameObject.SetActive(true);
		offButton.SetActive(true);
		onButton.SetActive(false);
		navigationStyleToggleButton.SetActive(true);
	}


	public void HideJoysticks()
	{
		GetComponentInChildren<TranslationJoystick>(true).gameObject.SetActive(false);
		GetComponentInChildren<RotationJoystick>(true).gameObject.SetActive(false);
		offButton.SetActive(false);
		onButton.SetActive(true);
		navigationStyleToggleButton.SetActive(false);
	}


	public void ToggleNavigationStyle()
	{
		iceStyleNavigation = !iceStyleNavigation;
		UpdateNavigationStyleEffects();
	}


	public void UpdateNavigationStyleEffects()
	{
		// The two flags are set opposite to each other: ice style makes the translation joystick's
		// x turn and the rotation joystick's x slide, and turning it off swaps them.
		GetComponentInChildren<TranslationJoystick>(true).HorizontalAxisRotates = iceStyleNavigation;
		GetComponentInChildren<RotationJoystick>(true).HorizontalAxisRotates = !iceStyleNavigation;

		Image navigationStyleToggleMesh = navigationStyleToggleButton.GetComponent<Image>();
		// The toggle button is fully opaque when ice style is on and at quarter alpha when it is
		// off.
		navigationStyleToggleMesh.color = new Color(1.0f, 1.0f, 1.0f, (iceStyleNavigation ? 1.0f : 0.25f));
	}
}

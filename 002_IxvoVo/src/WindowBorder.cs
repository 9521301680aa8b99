/*
 * Swaps the border image to the active or inactive sprite as the application gains or loses focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowBorder : MonoBehaviour
{
	public Image mImage;
	public Sprite ActiveSprite;
	public Sprite InactiveSprite;

	// Use this for initialization
	void Start()
	{
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if (true == hasFocus)
		{
			mImage.sprite = ActiveSprite;
		}
		else
		{
			mImage.sprite = InactiveSprite;
		}
	}
}

/*
 * Shows or hides its game object; the ready button handler does nothing.
 */
using IxvoVo;
using UnityEngine;

public class GoToSpaceUIActions : MonoBehaviour
{
	public void Show()
	{
		gameObject.SetActive (true);
	}
	public void Hide()
	{
		gameObject.SetActive (false);
	}

	public void ReadyButtonClicked()
	{
	}
}

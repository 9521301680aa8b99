/*
 * Runs a paged marketing walkthrough. Show starts at the first page, and NextSlide and
 * PreviousSlide step through Pages. Finishing the last page or pressing skip stores the current
 * marketing version in PlayerPrefs and moves the app to its next UI state. HasCompletedMarketing
 * compares the stored version with the current one, so raising CURRENT_MARKETING_VERSION makes the
 * walkthrough count as unfinished again.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using IxvoVo;

public class MarketingUIActions : MonoBehaviour
{
    public PageAspectRatio[] Pages;

	/// <summary>
	/// Used when no version is stored, so a fresh install never matches the current version.
	/// </summary>
	private const string DEFAULT_ORIGINAL_MARKETING_VERSION = "1.0";
	private const string CURRENT_MARKETING_VERSION = "1.5";

	private int currentPageIndex = 0;

	public void Show ()
	{
		// Stops autorotation into landscape while the pages show; nothing in this class turns it
		// back on.
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;

		gameObject.SetActive (true);

		currentPageIndex = 0;

		if (Pages.Length > 0)
		{
			setPageActive (0);
		}
	}

	private void setPageActive (int index)
	{
		for (int i = 0; i < Pages.Length; i++)
		{
			Pages [i].gameObject.SetActive (false);
		}
		Pages [index].gameObject.SetActive (true);

		// A page with no graphic for the current aspect ratio ends the whole walkthrough rather
		// than moving on to the next page.
		if (Pages [index].HasGraphicForAspectRatio (Settings.aspectRatio))
		{
			Pages [index].ShowGraphicForAspectRatio (Settings.aspectRatio);
		}
		else
		{
			SkipButtonClicked ();
		}
	}

	public void Hide ()
	{
		gameObject.SetActive (false);
	}

	public bool HasCompletedMarketing()
	{
		Debug.Log ("MarketingUI::HasCompletedMarketing - " + (PlayerPrefs.HasKey ("MarketingVersion") ? PlayerPrefs.GetString ("MarketingVersion") : "false"));
		return PlayerPrefs.GetString("MarketingVersion", DEFAULT_ORIGINAL_MARKETING_VERSION).Equals(CURRENT_MARKETING_VERSION);
	}

	private enum DraggedDirection
	{
		Up,
		Down,
		Right,
		Left
	}

	public void SkipButtonClicked ()
	{
		Debug.Log ("MarketingUI::SkipButtonClicked");
		if (!HasCompletedMarketing())
		{
			// Written only when missing or out of date, then saved at once so it survives a
			// restart.
			PlayerPrefs.SetString("MarketingVersion", CURRENT_MARKETING_VERSION);
			PlayerPrefs.Save ();
		}

		// Connected users go to the running view with its menu; everyone else goes to discovery.
		if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
		{
			ApplicationUIState.setUIState (UIState.RunningWithMenu);
		}
		else
		{
			ApplicationUIState.setUIState (UIState.Discovery);
		}
	}

    /**********************************************************************/
    // EventSystem Actions
    /**********************************************************************/

    public void OnEndDrag(BaseEventData eventData)
    {
                
    }
    public void NextSlide()
    {
        // The last page finishes the walkthrough instead of advancing.
        if (currentPageIndex == Pages.Length - 1)
        {
            SkipButtonClicked();
        }
        else
        {

            currentPageIndex++;
            setPageActive(currentPageIndex);
        }
    }
    public void PreviousSlide()
    {
        // Does nothing on the first page.
        if (currentPageIndex > 0)
        {
            currentPageIndex--;
            setPageActive(currentPageIndex);
        }
    }
    private DraggedDirection GetDragDirection(Vector3 dragVector)           //Check Vector direction
    {
        float positiveX = Mathf.Abs(dragVector.x);
        float positiveY = Mathf.Abs(dragVector.y);
        DraggedDirection draggedDir;
        // Ties go to the vertical axis: (3, 3) gives Up, and (3, -5) gives Down because its
        // vertical part is larger.
        if (positiveX > positiveY)
        {
            draggedDir = (dragVector.x > 0) ? DraggedDirection.Right : DraggedDirection.Left;
        }
        else
        {
            draggedDir = (dragVector.y > 0) ? DraggedDirection.Up : DraggedDirection.Down;
        }
        Debug.Log(draggedDir);
        return draggedDir;
    }
}

using IxvoVo.Multiplayer;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Runs a swipeable first-run tutorial; exactly one page of Pages is active at a time, and swiping
/// left or right moves between them.
/// </summary>
public class NewTutorialUIActions : MonoBehaviour
{
    /// <summary>
    /// Used for swipe gestures. I.e. if the user swipes right we just need to know that they swiped right
    /// </summary>
    private enum DraggedDirection
    {
        Up,     //Swiped up
        Down,   //Swiped down
        Right,  //Swiped right
        Left    //Swiped left
    }

    public Button SkipButton; //The "Skip"/"Done" button that exits the tutorial

    public GameObject[] Pages; //The list of pages that make up the tutorial
    private int currentPageIndex;   //The index currentPage a.k.a. the Serial number that correlates with the current page being shown

	/// <summary>
	/// Portrait orientation is forced while the tutorial is shown, and nothing in this class turns
	/// autorotation back on, so that is left to whoever shows the next screen.
	/// </summary>
	public void Show()
	{
        //Disable autorotation to landscape
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;

        gameObject.SetActive(true);

        //Start the pages on the first page, for now
        currentPageIndex = 0;

        //If the number of pages is not zero that shows the first page. This is for safety.
        if(Pages.Length != 0)
        {
            // Every page is hidden first so that only the first page shows.
            foreach (GameObject page in Pages)
            {
                page.SetActive(false);
            }
            Pages[0].SetActive(true);

            SkipButton.GetComponentInChildren<Text>().text = (currentPageIndex < (Pages.Length - 1)) ? "Skip" : "Done";
        }
	}

	public void Hide()
	{
        gameObject.SetActive(false);
	}

    /// <summary>
    /// Check if it is the first time the user has completed the tutorial.
    /// Especially useful to check if it is right to show the sample experience in the post Calibration process
    /// </summary>
    /// <returns></returns>
    public bool HasCompletedTutorial()
    {
        bool hasCompletedTutorialBefore;

        // Convert.ToBoolean accepts "true" or "false" in any casing, and any other stored text
        // throws a FormatException. The default "false" means a first run counts as not completed.
        hasCompletedTutorialBefore = Convert.ToBoolean(PlayerPrefs.GetString("HasCompletedNewTutorial", "false"));

        return hasCompletedTutorialBefore;
    }

    public void SkipButtonClicked()
    {
        Debug.Log("NewTutorialUI::SkipButtonClicked");

        // On the first completion the flag is saved and the user goes on to DiscoverConnections.
        // Later runs return to whatever screen opened the tutorial.
        if (!HasCompletedTutorial())
        {
            PlayerPrefs.SetString("HasCompletedNewTutorial", "true");
            PlayerPrefs.Save();

            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.DiscoverConnections);
        }
        else
        {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.Instance.PreviousState);
        }
    }

    #region Gesture Stuff
    public void OnEndDrag(BaseEventData eventData)
    {
        // A cast with as gives null for a non-pointer event, and the lines below would then throw;
        // this handler expects only pointer drags.
        PointerEventData pointerEventData = eventData as PointerEventData;

        Debug.Log("Press position + " + pointerEventData.pressPosition);
        Debug.Log("End position + " + pointerEventData.position);

        Vector2 dragVector = pointerEventData.position - pointerEventData.pressPosition;
        Vector3 normalVector = dragVector.normalized;

        Debug.Log("norm + " +  normalVector);

        //Loops through each and every single page in the Pages array
        foreach (GameObject page in Pages)
        {
            //Disables the GameObject/Page or the currently active page goes to the background so the one that will be shown
            //next can come forward
            page.SetActive(false);
        }

        //Gets the direction of the swipe gesture (left, right, up or down)
        DraggedDirection dir = GetDragDirection(normalVector);

        // Up and Down swipes fall through without changing the page, so the current page is simply
        // shown again.
        switch (dir)
        {
            case DraggedDirection.Right: //Swiped right to go to the previous page

                //This part makes sure the user doesn't go beyond the first page, i.e. doesn't go
                //to an index lower than zero
                if (currentPageIndex > 0)
                {
                    currentPageIndex--; //Decreses the current page index. Basically goes back by one page index

                }
                break;

            case DraggedDirection.Left: //Swiped left to go to the next page
                // Keeps the index within 0..Pages.Length-1; with an empty Pages array the indexing
                // below throws.
                if (currentPageIndex < (Pages.Length - 1))
                {
                    currentPageIndex++; //Increases the current page index. Basically goes forward by one page index
                }
                break;
        }

        // Every page was hidden above, so this re-shows exactly one page even when the swipe was
        // at an edge.
        Pages[currentPageIndex].SetActive(true); //Activates the right page, that's the one to be shown to the user basically.. 

        //If it is the last page then it changes the text to Done. Else it is Skip...
        SkipButton.GetComponentInChildren<Text>().text = (currentPageIndex < (Pages.Length - 1)) ? "Skip" : "Done";
    }

    //Figures out which of the drag directions your finger has taken
    private DraggedDirection GetDragDirection(Vector3 dragVector)
    {
        // Whichever axis has the larger absolute value wins. For example, (0.8, -0.6) is Right and
        // (0.6, -0.8) is Down. An exact tie counts as vertical.
        float positiveX = Mathf.Abs(dragVector.x);
        float positiveY = Mathf.Abs(dragVector.y);
        
        DraggedDirection draggedDir;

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
    #endregion
}

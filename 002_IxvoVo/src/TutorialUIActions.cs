/*
 * Runs a paged tutorial navigated by swipes, with a Skip/Done button. Show locks landscape
 * autorotation off and shows the first page. OnEndDrag measures the swipe from press to release,
 * hides all pages and shows the neighbouring one. A PlayerPrefs string records completion, and the
 * skip button uses it to pick the next UI state.
 */
using IxvoVo;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialUIActions : MonoBehaviour
{
    enum DraggedDirection
    {
        Up,
        Down,
        Right,
        Left
    }

    public Button SkipButton;

    public GameObject[] Pages;
    private int currentPageIndex;
     
    public void Show()
    {
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        gameObject.SetActive(true);
        currentPageIndex = 0;
        // Only page 0 is activated here; other pages keep whatever state they had.
        if(Pages.Length > 0) { Pages[0].SetActive(true); }
        
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public bool HasCompletedTutorial()
    {
        // The flag is stored as the text "true" or "false"; a missing key falls back to "false".
        return Convert.ToBoolean(PlayerPrefs.GetString("HasCompletedTutorial", "false"));
    }

    public void SkipButtonClicked()
    {
        Debug.Log("TutorialUI::SkipButtonClicked");
        if (!HasCompletedTutorial())
        {
            // On the first finish the tutorial is marked done and the user goes to Discovery;
            // later finishes go straight to Running.
            PlayerPrefs.SetString("HasCompletedTutorial", "true");
            PlayerPrefs.Save();
            ApplicationUIState.setUIState(UIState.Discovery);
        }
        else
        {
            ApplicationUIState.setUIState(UIState.Running);
        }
    }

    public void OnEndDrag(BaseEventData eventData)
    {
        PointerEventData testData = eventData as PointerEventData;
        Debug.Log("Press position + " + testData.pressPosition);
        Debug.Log("End position + " + testData.position);


        // Only the direction matters, so the vector is normalized and its length is not checked.
        Vector3 delta = testData.position - testData.pressPosition;
        Vector3 norm = delta.normalized;
        Debug.Log("norm + " + norm);

        foreach (GameObject g in Pages)
        {
            g.SetActive(false);
        }

        DraggedDirection direction = GetDragDirection(norm);
        switch (direction)
        {
            // A right swipe goes back a page and a left swipe goes forward; both stop at the ends.
            // Up and down swipes leave the index unchanged but still redraw the page.
            case DraggedDirection.Right:
                if(currentPageIndex > 0)
                {
                    currentPageIndex--;
                }
                break;
            case DraggedDirection.Left:
                if(currentPageIndex < Pages.Length - 1)
                {
                    currentPageIndex++;
                }
                break;
        }

        Pages[currentPageIndex].SetActive(true);

        //Change text depending on whether we are at the last page
        SkipButton.GetComponentInChildren<Text>().text = currentPageIndex < Pages.Length - 1 ? "Skip" : "Done";

    }

    private DraggedDirection GetDragDirection(Vector3 dragVector)
    {
        float positiveX = Mathf.Abs(dragVector.x);
        float positiveY = Mathf.Abs(dragVector.y);
        DraggedDirection draggedDir;
        // The axis with the larger magnitude wins and a tie counts as vertical. Example: (0.6,
        // 0.8) gives Up and (-0.8, 0.6) gives Left.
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

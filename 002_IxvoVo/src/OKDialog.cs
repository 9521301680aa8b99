/*
 * Shows a single-button message dialog and runs a caller-supplied action when OK is pressed. Show
 * stores the new title and body, clears the visible text and moves the first child panel to a
 * vertical anchor. It then activates the dialog and tells ApplicationUIState whether it is modal.
 * Update copies the stored strings into the Text fields on the next frame and clears them. Hide
 * and the OK handler deactivate the dialog and reset the modal state.
 */
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class OKDialog : MonoBehaviour
{
    public Button OKButton;
    public Text TitleText;
    public Text BodyText;
    public System.Action OKAction;

    public enum DialogVerticalPlacement
    {
        Upper,
        Centered,
        Lower
    };

    private string newTitle;
    private string newBody;

    public void Show(string title, string body, System.Action okAction, DialogVerticalPlacement verticalPlacement = DialogVerticalPlacement.Centered, bool modal = false)
    {

        // Only logs when the dialog is being opened from hidden, so calling Show again while it is
        // visible only replaces its content.
        if (!gameObject.activeSelf)
            Debug.Log("Dialog: " + title + " : "+ body);

        // The text is stored here and written by Update on a later frame; until then both fields
        // are blank.
        newTitle = title;
        newBody = body;
        TitleText.text = "";
        BodyText.text = "";
        OKAction = okAction;
        // Positions the first child, not this object: min and max anchors are set to the same Y,
        // so the panel sits at that fraction of the parent height.
        RectTransform myRectTransform = gameObject.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
        if (verticalPlacement == DialogVerticalPlacement.Centered)
        {
            myRectTransform.anchorMin = new Vector2(myRectTransform.anchorMin.x, 0.5f);
            myRectTransform.anchorMax = new Vector2(myRectTransform.anchorMax.x, 0.5f);
        }
        else if (verticalPlacement == DialogVerticalPlacement.Lower)
        {
            myRectTransform.anchorMin = new Vector2(myRectTransform.anchorMin.x, 0.25f);
            myRectTransform.anchorMax = new Vector2(myRectTransform.anchorMax.x, 0.25f);
        }
        else if (verticalPlacement == DialogVerticalPlacement.Upper)
        {
            // Upper uses 0.7 and Lower uses 0.25, so the two placements are not mirror images
            // around the 0.5 centre.
            myRectTransform.anchorMin = new Vector2(myRectTransform.anchorMin.x, 0.7f);
            myRectTransform.anchorMax = new Vector2(myRectTransform.anchorMax.x, 0.7f);
        }

        gameObject.SetActive(true);

        ApplicationUIState.SetModalState(modal);
        ApplicationUIState.menuShown(this.gameObject);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        ApplicationUIState.SetModalState(false);
        ApplicationUIState.menuHidden(this.gameObject);
    }

    private void Update()
    {
        // Null marks "nothing pending", so each stored string is applied once and the field then
        // stays as set.
        if (newTitle != null)
        {
            TitleText.text = newTitle;
            newTitle = null;
        }

        if (newBody != null)
        {
            BodyText.text = newBody;
            newBody = null;
        }
    }

    public void OnOKButtonClicked()
    {
        // Hiding before the action runs means an action that calls Show on this dialog again is
        // not undone by the Hide.
        Hide();
        if (OKAction != null) { OKAction(); }
    }
}

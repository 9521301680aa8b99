/*
 * Shows a dialog with a title, a body and six labeled buttons, each tied to its own callback. Show
 * fills the texts, stores the six callbacks, activates the object and reports it to
 * ApplicationUIState as shown, while Hide deactivates it and reports it hidden. When one of the
 * click handlers runs and its callback is null, nothing happens and the dialog stays open.
 * Otherwise the dialog is hidden first and then the callback runs.
 */
using System;
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class SixButtonDialog : MonoBehaviour
{
    public Text TitleText;
    public Text BodyText;
    public Text FirstButtonText;
    public Text SecondButtonText;
    public Text ThirdButtonText;
    public Text FourthButtonText;
    public Text FifthButtonText;
    public Text SixthButtonText;

    public Action FirstAction;
    public Action SecondAction;
    public Action ThirdAction;
    public Action FourthAction;
    public Action FifthAction;
    public Action SixthAction;

    bool shown = false;
    public void Show(string title,
    	string body,
    	string firstText,
    	string secondText,
    	string thirdText,
        string fourthText,
        string fifthText,
        string sixthText,
    	Action firstAction,
    	Action secondAction,
    	Action thirdAction,
        Action fourthAction,
        Action fifthAction,
        Action sixthAction)
    {
        // The dialog text is logged only if the object was inactive before this call, so calling
        // Show on an open dialog replaces its content without logging again.
        if (!this.gameObject.activeSelf)
        {
            Debug.Log("Dialog: " + title + " : " + body);
        }
        TitleText.text = title;
        BodyText.text = body;
        FirstButtonText.text = firstText;
        SecondButtonText.text = secondText;
        ThirdButtonText.text = thirdText;
        FourthButtonText.text = fourthText;
        FifthButtonText.text = fifthText;
        SixthButtonText.text = sixthText;
        // Callbacks from any earlier Show are overwritten, and a null callback makes that button
        // do nothing.
        FirstAction = firstAction;
        SecondAction = secondAction;
        ThirdAction = thirdAction;
        FourthAction = fourthAction;
        FifthAction = fifthAction;
        SixthAction = sixthAction;
        this.gameObject.SetActive(true);
        ApplicationUIState.menuShown(this.gameObject);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
        ApplicationUIState.menuHidden(this.gameObject);
    }

    public void OnFirstButtonClicked()
    {
        if (this.FirstAction != null)
        {
            // Hiding before the callback runs lets the callback call Show on this same dialog
            // without a later Hide closing it.
            Hide();
            this.FirstAction();
        }
    }

    public void OnSecondButtonClicked()
    {
        if (this.SecondAction != null)
        {
            Hide();
            this.SecondAction();
        }
    }

    public void OnThirdButtonClicked()
    {
        if (this.ThirdAction != null)
        {
            Hide();
            this.ThirdAction();
        }
    }

    public void OnFourthButtonClicked()
    {
        if (this.FourthAction != null)
        {
            Hide();
            this.FourthAction();
        }
    }

    public void OnFifthButtonClicked()
    {
        if (this.FifthAction != null)
        {
            Hide();
            this.FifthAction();
        }
    }

    public void OnSixthButtonClicked()
    {
        if (this.SixthAction != null)
        {
            Hide();
            this.SixthAction();
        }
    }

}

/*
 * Drives a reusable two-button dialog. Show fills in the title, body and button labels and stores
 * both callbacks. It can also show and preset a checkbox. It then activates the object and reports
 * it, with the modal flag, to ApplicationUIState. Each button handler hides the dialog first, then
 * runs its stored action. Last, it runs ToggleCheckedAction if the checkbox is shown and ticked.
 */
using System;
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class TwoButtonDialog : MonoBehaviour
{
    public Button SecondButton;
    public Text TitleText;
    public Text BodyText;
    public Text FirstButtonText;
    public Text SecondButtonText;
    public Toggle DontShowToggle;

    public Action FirstAction;
    public Action SecondAction;
    public Action ToggleCheckedAction;

    public void Show(string title, string body, Action firstAction, Action secondAction, string firstText, string secondText, bool showToggle = false, bool initialToggleState = false, Action toggleAction = null, string toggleText = null, bool modal = false)
    {
        // Logged only when the dialog was hidden, so refilling a dialog that is already open
        // writes nothing.
        if (!this.gameObject.activeSelf)
        {
            Debug.Log("Dialog: " + title + " : " + body);
        }
        TitleText.text = title;
        BodyText.text = body;
        FirstButtonText.text = firstText;
        SecondButtonText.text = secondText;
        FirstAction = firstAction;
        SecondAction = secondAction;

        if (showToggle == true)
        {
            DontShowToggle.gameObject.SetActive(true);
            DontShowToggle.isOn = initialToggleState;
            if (toggleText != null)
            {
                DontShowToggle.GetComponentInChildren<Text>().text = toggleText;
            }
            // This is set only when the checkbox is shown. Otherwise the previous callback is
            // kept, but the activeSelf check in the click handlers stops it from running.
            ToggleCheckedAction = toggleAction;
        }
        else
        {
            DontShowToggle.gameObject.SetActive(false);
        }

        this.gameObject.SetActive(true);
        ApplicationUIState.SetModalState(modal);
        ApplicationUIState.menuShown(this.gameObject);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
        ApplicationUIState.SetModalState(false);
        ApplicationUIState.menuHidden(this.gameObject);
    }

    public void OnFirstButtonClicked()
    {
        // The dialog is hidden before the action runs, so an action that calls Show again opens a
        // fresh dialog that is not closed straight after.
        Hide();
        if (FirstAction != null)
        {
            FirstAction();
        }
        if (DontShowToggle.gameObject.activeSelf && DontShowToggle.isOn && ToggleCheckedAction != null)
        {
            ToggleCheckedAction();
        }
    }

    public void OnSecondButtonClicked()
    {
        Hide();
        if (SecondAction != null)
        {
            SecondAction();
        }
        if (DontShowToggle.gameObject.activeSelf && DontShowToggle.isOn && ToggleCheckedAction != null)
        {
            ToggleCheckedAction();
        }
    }
}

/*
 * Provides one shared yes/no dialog, stored in Instance on Awake, that callers fill through Show
 * with a title, body, optional toggle and callbacks. Show clears the texts and stores the new
 * ones, and the next Update writes them. Either button hides the dialog, runs its action, and then
 * runs the toggle action if the toggle was visible and checked.
 */
using IxvoVo;
using System;
using UnityEngine;
using UnityEngine.UI;

public class YesNoDialog : MonoBehaviour
{
    public Button YesButton;
    public Button NoButton;
    public Text TitleText;
    public Text BodyText;
    public Toggle DontShowToggle;

    static public YesNoDialog Instance;

    private string newTitle;
    private string newBody;
    public Action YesAction;
    public Action NoAction;
    public Action ToggleCheckedAction;

    public void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Each call replaces the stored yes and no callbacks. toggleAction is stored only when
    /// showToggle is true; an earlier action may remain, but it never runs for a hidden toggle
    /// because the buttons check its visibility.
    /// </summary>
    public void Show(string title, string body, Action yesAction, Action noAction, bool showToggle = false, bool initialToggleState = false, Action toggleAction = null, string toggleText = null, bool modal = false)
    {
        if (!this.gameObject.activeSelf)
        {
            Debug.Log("Dialog: " + title + " : " + body);
        }
        
        newTitle = title;
        newBody = body;

        // because the titles and body may be too long, we'll temporarily alter the text alignment so they appear in one line initially, then set the text when we can use one line.
        TitleText.text = "";
        BodyText.text = "";
        if (ClientChooser.isWindowedARClient())
        {
            // Windowed AR clients get left-aligned body text.
            BodyText.alignment = TextAnchor.MiddleLeft;
        }
        YesAction = yesAction;
        NoAction = noAction;

        if (showToggle == true)
        {
            DontShowToggle.gameObject.SetActive(true);
            DontShowToggle.isOn = initialToggleState;
            if (toggleText != null)
            {
                DontShowToggle.GetComponentInChildren<Text>().text = toggleText;
            }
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

    private void Update()
    {
        // Pending texts are cleared once applied, so each Show writes its text only once.
        if(newTitle != null)
        {
            TitleText.text = newTitle;
            newTitle = null;
        }

        if(newBody != null)
        {
            BodyText.text = newBody;
            newBody = null;
        }
    }
    public void OnYesButtonClicked()
    {
        // The toggle state and action are read before Hide and the yes action run, so an action
        // that opens another dialog cannot change what this click does.
        bool toggleChecked = DontShowToggle.gameObject.activeSelf && DontShowToggle.isOn;
        Action toggleAction = ToggleCheckedAction;
        Hide();
        if (YesAction != null)
        {
            YesAction();
        }
        if (toggleChecked && toggleAction != null)
        {
            toggleAction();
        }
    }

    public void OnNoButtonClicked()
    {
        bool toggleChecked = DontShowToggle.gameObject.activeSelf && DontShowToggle.isOn;
        Action toggleAction = ToggleCheckedAction;
        Hide();
        if (NoAction != null)
        {
            NoAction();
        }

        if (toggleChecked && toggleAction != null)
        {
            toggleAction();
        }
    }

}

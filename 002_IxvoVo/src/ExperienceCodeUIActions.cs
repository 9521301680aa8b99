/*
 * Drives the experience-code entry screen. Each frame, Update reformats what the user types into
 * the dashed form "123-456-789". Once the text reaches eleven characters, StartExperienceSearch
 * strips the dashes and asks IxvoVoHub for the experience, which reports back through error,
 * result or singleResult. Text containing a dot is instead treated as a relay server address,
 * which reveals the join button whose handler connects to it directly. Show clears the lookup flag
 * and loads the text given to setDefaultText, and AddNumber, Backspace and ClearTextBox edit the
 * same text box that Update watches.
 */
using System.Collections.Generic;
using IxvoVo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using WebSocketSharp;
using Assets.IxvoVo.Scripts.Utilities;


public class ExperienceCodeUIActions : MonoBehaviour, IxvoVoHubCaller
{

	/// <summary>
	/// Set in Awake, so other code reaches whichever instance awoke most recently.
	/// </summary>
	public static ExperienceCodeUIActions Instance;

	/// <summary>
	/// Activated by Show and deactivated by singleResult once a lookup succeeds.
	/// </summary>
	public GameObject[] ObjectsToHide;

	public InputField experienceCodeBox;

	public GameObject[] PublicExperienceObjects;

	public Text PublicExpText;

	public Text loadingText;

	public GameObject PasteButton;

	public GameObject[] QRCodeObjects;

	public GameObject JoinButton;

	public GameObject ExperienceNotFoundPanel;

    public GameObject LowerPanel;

	public Image[] DesktopBackgrounds;

	/// <summary>
	/// Holds the text as it was at the end of the previous Update; comparing its length with the
	/// current one shows that a character was just typed, for example going from 2 to 3 characters.
	/// </summary>
	private string lastFrameText = "";

	/// <summary>
	/// Set when a hub lookup starts and cleared by Show and by each hub callback, so Update does
	/// not start a second lookup while one is pending.
	/// </summary>
	private bool experienceLookupInProgress;

	private float tapStartTime = 0;

	private const float LONG_TAP_TIME = 1f;
    /// <summary>
    /// Copied into the code box each time Show runs; changed only through setDefaultText.
    /// </summary>
    string defaultInput = "";
    public GameObject PushableButtonRoot;

    void Awake()
	{
		Instance = this;
	}

	void Start ()
	{
		experienceLookupInProgress = false;

        // SetInsetAndSizeFromParentEdge measures from the parent's top edge, so the absolute y is
        // used as the inset: an anchored y of -200 becomes -150 and then an inset of 150, which
        // moves the box 50 units up and keeps its height.
        if (ClientChooser.isHMD() == true)
        {

            //move the text higher
            RectTransform voipIPRT = experienceCodeBox.GetComponent<RectTransform>();

            float yPos = voipIPRT.anchoredPosition.y;
            yPos += 50f;
            voipIPRT.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, Mathf.Abs(yPos), voipIPRT.rect.height);

            RectTransform LowerPanelRT = LowerPanel.GetComponent<RectTransform>();

            yPos = LowerPanelRT.anchoredPosition.y;
            // Same conversion for the lower panel: a y of -100 becomes -450 and a top inset of
            // 450, which moves it 350 units down.
            yPos -= 350f;
            LowerPanelRT.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, Mathf.Abs(yPos), LowerPanelRT.rect.height);
        }
    }

	/// <summary>
	/// Starts false, so text that is already eleven characters on the first frame does not start a
	/// search; the length must differ from eleven in some frame first.
	/// </summary>
	bool lastWasNot11 = false;
	void Update ()
	{
		// Without a dot the text is read as an experience code; with one it is read as an IP
		// address and only the join button changes.
		if(experienceCodeBox.text.Contains(".") == false){
                
            if (JoinButton.activeSelf){
				JoinButton.SetActive(false);
			}

			// Do simple mathematical checks for presentation of the numbers and dasheses
			if( (lastFrameText.Length == 2 && experienceCodeBox.text.Length == 3)
				|| (lastFrameText.Length == 6 && experienceCodeBox.text.Length == 7)){
				// Appends a dash only when the length has just grown across a group boundary, so
				// typing the third digit turns "12" into "123-", while shrinking back to that
				// length adds nothing.
				experienceCodeBox.text = experienceCodeBox.text + "-";
                //we only want to do this when on desktop
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
                {
                    experienceCodeBox.caretPosition = experienceCodeBox.text.Length; // force display of the character
                }
            }

			// Covers input that skipped the per-frame step, such as pasted text: "1234" becomes
			// "123-4".
			if (experienceCodeBox.text.Length > 3 && experienceCodeBox.text[3] != '-')
			{
				experienceCodeBox.text = experienceCodeBox.text.Substring(0, 3) + "-" +
										 experienceCodeBox.text.Substring(3);
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
                {
                    experienceCodeBox.caretPosition = experienceCodeBox.text.Length; // force display of the character
                }
					
			}

			// Same repair for the second dash, so "123-4567" becomes "123-456-7".
			if (experienceCodeBox.text.Length > 7 && experienceCodeBox.text[7] != '-')
			{
				experienceCodeBox.text = experienceCodeBox.text.Substring(0, 7) + "-" +
										 experienceCodeBox.text.Substring(7);
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
                {
                    experienceCodeBox.caretPosition = experienceCodeBox.text.Length; // force display of the character
                }

            }

			// Eleven characters is the full "123-456-789" form; the search fires only on the frame
			// the length changes to eleven, not on every frame it stays there.
			if (experienceCodeBox.text.Length == 11)
			{
                if (lastWasNot11)
                {
                    lastWasNot11 = false;
                    if (!experienceLookupInProgress)
                        StartExperienceSearch();
                }
			}
			else
			{
				lastWasNot11 = true;
			}
		}
		else{

            if (JoinButton.activeSelf == false)
            {
                JoinButton.SetActive(true);
            }
		}


		// Saved after all reformatting, so the next frame compares against the text as shown.
		lastFrameText = experienceCodeBox.text;
	}

	/******************************************************************/
	// Replacements for Canvas activity
	/******************************************************************/

	// Calls this UI to show once the other one's have hidden
	public void Show()
	{
		// Clears any lookup left pending from a previous visit, so a new code can trigger a
		// search.
		experienceLookupInProgress = false;
		ApplicationUIState.setTitleBarText ("Enter Code");

		gameObject.SetActive(true);

		for (int i = 0; i < ObjectsToHide.Length; i++)
		{
			ObjectsToHide[i].SetActive(true);
		}

        PasteButton.SetActive(false);
		loadingText.gameObject.SetActive(false);
		experienceCodeBox.gameObject.SetActive(true);

        //Populate the text box with the current IP if we have it. Else, use default
        experienceCodeBox.text = defaultInput;

		// Null entries are skipped here, unlike the other arrays in this method.
		for (int i = 0; i < QRCodeObjects.Length; i++)
		{
			if (QRCodeObjects[i] != null)
			{
                QRCodeObjects[i].SetActive(false);
            }
		}

        if (ClientChooser.isHMD() == true)
        {
            if(PushableButtonRoot != null)
                PushableButtonRoot.SetActive(true);
        } else
        {
            if (PushableButtonRoot != null)
                PushableButtonRoot.SetActive(false);
        }

        // Desktop backgrounds are only switched on here; this class never switches them off.
        if (Settings.connectDirectlyToICE == false)
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                foreach (var image in DesktopBackgrounds)
                {
                    image.gameObject.SetActive (true);
                }
            }
        }
        
        if (PublicExpText != null)
        {
            // A null name means no public experience is available, so its objects are hidden and
            // the label keeps its old text.
            string publicExpName = ConnectionManager.Instance.GetFirstPublicExperienceName();
            if (publicExpName == null)
            {
                for (int i = 0; i < PublicExperienceObjects.Length; i++)
                {
                    PublicExperienceObjects[i].SetActive(false);
                }
            }
            else
            {
                for (int i = 0; i < PublicExperienceObjects.Length; i++)
                {
                    PublicExperienceObjects[i].SetActive(true);
                }

                PublicExpText.text = ConversionUtilities.ConvertFilenameToTitle(publicExpName);
            }
        }

        // Focuses the field so typing goes straight into it without a click.
        experienceCodeBox.Select();
        experienceCodeBox.ActivateInputField();
    }

	public void Hide()
	{		
		gameObject.SetActive(false);

        // The windowed AR client also clears its info message when this screen closes.
        if (ClientChooser.isWindowedARClient ())
        {
			MobileUIRootActions.Instance.displayInfo (string.Empty);
        }
        
        
    }

	public void ExperienceCodeBoxOnEndEdit()
	{
	}

	private void StartExperienceSearch()
	{
		//Don't lookup more than once or a bunch of hits could result in:
		//  1) that experience appearing more than once in the list, and
		//  2) too many lookups of the same experience at once.

		string[] strs = experienceCodeBox.text.Split('-');
		// Anything other than exactly two dashes is ignored and the flag stays clear;
		// "123-456-789" yields the code "123456789".
		if (strs.Length == 3)
		{
			string code = strs[0] + strs[1] + strs[2];
			
			experienceLookupInProgress = true;
			// The hub reports back through this object's error, result or singleResult methods,
			// and each of them clears the lookup flag.
			StartCoroutine(IxvoVoHub.getExperience(code, this));
		}

    }

	public void QRCodeButtonClicked()
	{
	}

	public void PublicButtonClicked()
	{
		ConnectionManager.Instance.JoinFirstPublicExperience();
	}

	public void EmailButtonClicked()
	{
		ConnectionManager.Instance.SendInfoEmail();
	}


    public void OnExperienceCodePointerDown()
	{
	}

	public void OnExperienceCodePointerUp()
	{
	}

	public void OnPointerUp()
	{
	}

	public void PasteButtonClicked()
	{
	}

	public void AddNumber(string number)
	{
		experienceCodeBox.text += number;
	}
	public void Backspace()
	{
		// At lengths 4 and 8 the text ends in an automatic dash, so the dash and the digit before
		// it are removed together: "123-" becomes "12".
		if (experienceCodeBox.text.Length == 4 || experienceCodeBox.text.Length == 8)
		{
			experienceCodeBox.text = experienceCodeBox.text.Substring(0, experienceCodeBox.text.Length - 2);
		}
		else if (experienceCodeBox.text.Length > 0)
		{
			experienceCodeBox.text = experienceCodeBox.text.Substring(0, experienceCodeBox.text.Length - 1);
		}
	}

	public void ClearTextBox()
	{
		experienceCodeBox.text = "";
	}

	public void error(string error)
	{
		experienceLookupInProgress = false;
		Debug.Log ("ExperienceCodeUIActions received error from hub: " + error);
		// Drops input focus before the not-found message appears.
		experienceCodeBox.DeactivateInputField ();

        if (ClientChooser.isWindowedARClient())
        {
            // The windowed AR client shows its own panel and returns before the dialog below.
            ExperienceNotFoundPanel.SetActive(true);
            return;
        }

        ApplicationUIState.showOKDialog("Not Found", "We couldn't find your experience. Check your code and try again. If you entered the code correctly, it may have expired.",

        () =>
        {
            // Runs when the dialog is confirmed; on a headset the pushable keypad is turned back
            // on so another code can be entered.
            if (ClientChooser.isHMD() == true)
            {

                if (PushableButtonRoot != null)
                    PushableButtonRoot.SetActive(true);
            }

        }, OKDialog.DialogVerticalPlacement.Centered);
	}

	public void result(List<Experience> experiences)
	{
		// A list of experiences only ends the pending lookup; nothing is shown.
		experienceLookupInProgress = false;
		
	}

	public void singleResult(Experience experience)
	{
		experienceLookupInProgress = false;
		// Swaps the entry field for the loading text and hides the other controls while
		// ConnectionManager joins the experience that was found.
		loadingText.gameObject.SetActive(true);
		experienceCodeBox.gameObject.SetActive(false);

        for (int i = 0; i < ObjectsToHide.Length; i++)
        {
            ObjectsToHide[i].SetActive(false);
        }

        if (PushableButtonRoot != null)
            PushableButtonRoot.SetActive(false);


        ConnectionManager.Instance.ExperienceConnectionButtonClicked(experience);
	}

    internal void setDefaultText(string defaultInput)
    {
        this.defaultInput = defaultInput;
    }

    public void JoinButtonClicked()
    {
        Debug.Log("Join Button Clicked");

        //split the string by the dots
       
        var ipNumbers = experienceCodeBox.text.Split(new char[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries);

        if(ipNumbers.Length == 4)
        {
            // The full, unsplit text is passed on as the server address.
            ConnectionManager.Instance.ConnectToRelayServer(experienceCodeBox.text);
            ApplicationUIState.setUIState(UIState.Running);
        }
    }
}

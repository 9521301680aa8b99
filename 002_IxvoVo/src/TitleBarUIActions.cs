using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Title bar that shows the screen title, a back button that depends on the UI state and client
/// type, and an options menu toggle.
/// </summary>
public class TitleBarUIActions : MonoBehaviour
{
    public static TitleBarUIActions Instance;

    public RectTransform Foreground;
    public Button BackButton;
    public Button VRBackButton;

    public Button MenuButton;
    public Text BackText;

    public Text TitleText;

    public OptionsMenuUIActions OptionsMenuUI;
    internal bool optionsOpen;

    void Awake()
    {
        // The last instance to wake becomes the static Instance; a second title bar replaces the
        // first.
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        CloseOptionsMenu();

        // Hide the options menu if we are on the oculus because its useless and causes issues if the menu button is hidden.
        if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT)
        {
            // The menu button stays hidden on Oculus clients for the whole session; Show never
            // turns it on again.
            MenuButton.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Back button and its label depend on state: none on DiscoverConnections, "Experiences" for a
    /// connected AR phone, "Back" otherwise.
    /// </summary>
    public void Show(MobileUIRootActions.UIState state)
    {
        gameObject.SetActive(true);

        //This case is the main app UI, shows in VR
        if(state == MobileUIRootActions.UIState.DiscoverConnections)
        {
            BackButton.gameObject.SetActive(false);
        }
        else
        {
            //We are not in the discover connections UI state, we should show the back button
            BackButton.gameObject.SetActive(true);

            //Case where we are a phone and connected to Samurai (ARKit)
            if (MobileUIRootActions.Instance != null && MobileUIRootActions.isActiveConnectedAR(state))
            {
                BackText.text = "Experiences";
            }
            //all other phone cases or HMD cases (besides Discover Connections)
            else
            {
                BackText.text = "Back";
            }
        }



    }

    /// <summary>
    /// Both back buttons are turned off first so only one is ever active: VRBackButton on an HMD,
    /// BackButton elsewhere.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        VRBackButton.gameObject.SetActive(false);
        BackButton.gameObject.SetActive(false);
        
        // Special case for the discovery screen, we don't show back buttons
        if (ApplicationUIState.getState() != UIState.Discovery)
        {
            if (ClientChooser.isHMD())
            {
                VRBackButton.gameObject.SetActive(true);
            }
            else
            {
                BackButton.gameObject.SetActive(true);

                BackText.text = "Back";
            }

        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves the foreground down by notchSize; each call moves it again, so it should be called
    /// once per layout.
    /// </summary>
    public void AdjustForIPhoneX(float notchSize)
    {
        if(Foreground != null)
        {

            // Only y changes; x is kept as it is.
            Foreground.anchoredPosition = new Vector2(Foreground.anchoredPosition.x, Foreground.anchoredPosition.y - notchSize);
        }

    }

    public void ReconnectButtonClicked()
    {
        Debug.Log("TitleBar::ReconnectButtonClicked");
        ApplicationUIState.TopLeftButtonExecuteAction();
    }

    /// <summary>
    /// Relies on optionsOpen being in step with the menu; OpenOptionsMenu sets it to true.
    /// </summary>
    public void ToggleOptionsMenu()
    {
        if (optionsOpen)
            CloseOptionsMenu();
        else
            OpenOptionsMenu();
    }

    public void OpenOptionsMenu()
    {
        Debug.Log("TitleBar::OpenOptionsMenu");
        OptionsMenuUI.Show();
        optionsOpen = true;
    }

    public void CloseOptionsMenu()
    {
    }

    public void ConnectionIconClicked()
    {
        var state = ConnectionManager.Instance.State;
    }

    public void SetTitleText(string newText)
    {
        // The name goes through ConvertFilenameToTitle, so the title shown can differ from the
        // string passed in.
        TitleText.text = Assets.IxvoVo.Scripts.Utilities.ConversionUtilities.ConvertFilenameToTitle(newText);
    }
}

/*
 * Discovery screen that lists public experiences and lets the user switch hub servers.
 * refreshExperienceConnectionsList rebuilds the list from ConnectionManager's
 * experienceConnections, with one prefab button per experience that reports its experience back to
 * ConnectionManager when clicked. Choosing a server stores the hub address in Settings, saves the
 * choice in PlayerPrefs and sets a ClientChooser flag to refresh discovery.
 * SetPublicExperiencesAvailable switches between the list and an empty-state panel and, on the
 * desktop 3D or HMD clients, resizes the backgrounds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using IxvoVo;

using System.Collections.Concurrent;

public class DiscoveryUI : MonoBehaviour {

    public GameObject PublicBackground;
    public GameObject NoPublicExperiences;
    public Text PublicTitleText;
    public Color NormalPublicColor;
    public Color DisabledPublicColor;
    public GameObject PublicExperiencePrefab;

    public Transform ContentPanel;

	public static DiscoveryUI Instance;

	public GameObject HubChoicesPanel;
    public GameObject HubChoiceProdIndicator;
    public GameObject HubChoiceDevIndicator;
    public GameObject HubChoiceLabIndicator;

	public Button UseIPButton;

	void Awake()
	{
		Instance = this;
	}

	public void Show()
	{
        gameObject.SetActive(true);
        SetPublicExperiencesAvailable(true);
		if (UseIPButton != null)
		{
			UseIPButton.gameObject.SetActive(Settings.showConnectWithIPButton);
		}
        ApplicationUIState.setTitleBarText("IxvoVo Experiences");
    }

	public void Hide()
	{
		gameObject.SetActive(false);
		// Clears ConnectionManager's experience-clicked flag whenever the screen closes.
		ConnectionManager.Instance.experienceButtonClicked = false;
	}

    void Start()
    {

    }

    void Update()
    {

    }

    /**
     * Hub Choice Sequence ---
     */

    public void settingsButtonClicked()
	{
        // Shows the indicator only for the hub that is currently selected; an unrecognized address
        // lights none.
        HubChoicesPanel.SetActive(true);
        if (Settings.HubUrl.Equals("https://hub.example"))
        {
            HubChoiceProdIndicator.SetActive(true);
        }
        else if (Settings.HubUrl.Equals("http://hub-dev.example"))
        {
            HubChoiceDevIndicator.SetActive(true);
        }
        else if (Settings.HubUrl.Equals("http://hub-lab.example"))
        {
            HubChoiceLabIndicator.SetActive(true);
        }
    }

    public void ProdServerButtonClicked()
    {
        Settings.HubUrl = "https://hub.example";
        HubServerChanged("PROD");
    }

    public void DevServerButtonClicked()
    {
        Settings.HubUrl = "http://hub-dev.example";
        HubServerChanged("DEV");
    }

    public void LabServerButtonClicked()
    {
        Settings.HubUrl = "http://hub-lab.example";
        HubServerChanged("LAB");
    }

    public void HubServerChanged(string hubKey)
    {
        // Close the Hub Choices panel.
        HubChoicesPanel.SetActive(false);
        // All three indicators are cleared, so the next time the panel opens only the new choice
        // is lit.
        HubChoiceProdIndicator.SetActive(false);
        HubChoiceDevIndicator.SetActive(false);
        HubChoiceLabIndicator.SetActive(false);

        // Set the default preference to make the setting stick.
        PlayerPrefs.SetString("PREFS_DEFAULT_HUB", hubKey);
        PlayerPrefs.Save();

        // Start the timer to force a refresh of the Experiences.
        ClientChooser.obtainIPAddressFromDiscovery = true;
    }

    /**
     * Hub Choice Sequence ---
     */

    public void refreshExperienceConnectionsList()
    {
        Debug.Log("Reset Layout list...");
        // Destroy is deferred to the end of the frame, so childCount stays the same while this
        // loop runs. The renamed children can still be found by name until then.
        for (int count = 0; count < ContentPanel.childCount; count++)
        {
            GameObject kid = ContentPanel.GetChild(count).gameObject;
            kid.name += "__Destroy__";
            Destroy(kid);
        }

        Debug.Log("Populate Layout list...");
        // With no experiences the empty-state panel is shown and no buttons are built.
        if (ConnectionManager.Instance.experienceConnections.Count == 0)
        {
            SetPublicExperiencesAvailable(false);
            return;
        }
        else
        {
            SetPublicExperiencesAvailable(true);
        }
        

        foreach (ConnectionManager.ExperienceWrapper experienceWrap in ConnectionManager.Instance.experienceConnections)
        {
            GameObject go = GameObject.Instantiate(PublicExperiencePrefab);
            go.transform.SetParent(ContentPanel, false);
            RectTransform rectTransform = go.GetComponent<RectTransform>();
            PublicExperienceUI exp = go.GetComponent<PublicExperienceUI>();
            Texture2D imageTexture = null;

            // Each loop pass has its own experienceWrap, so every button's callback sends the
            // experience it was built for. The thumbnail is passed as null.
            exp.Initialize(imageTexture, experienceWrap.experience.description, () => { ConnectionManager.Instance.ExperienceConnectionButtonClicked(experienceWrap.experience); });
        }
        if (HMDUIManager.Instance != null)
        {
            // Newly created buttons are made touchable only when an HMD UI manager exists.
            HMDUIManager.addTouchableToAllComponents(ContentPanel.transform);
        }
    }

    public void SkipDiscoveryButtonClicked()
    {
        ConnectionManager.Instance.SkipDiscoveryState();
    }

    public void EmailButtonClicked()
    {
        ConnectionManager.Instance.SendInfoEmail();
    }

    internal void ChangeSkipText(string value)
    {
        // Looked up by name on every call, so it silently does nothing when no object with that
        // name is active.
        GameObject skipButon = GameObject.Find("SkipDiscoveryButton");
        if (skipButon != null)
        {
            skipButon.GetComponentInChildren<Text>().text = value;
        }
    }

    private void SetPublicExperiencesAvailable(bool available)
    {
        // Does nothing at all unless all three UI references are assigned.
        if (PublicTitleText != null && NoPublicExperiences != null && PublicBackground != null)
        {
            if (available)
            {
                PublicTitleText.color = NormalPublicColor;
                NoPublicExperiences.SetActive(false);
                PublicBackground.SetActive(true);

                if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D || ClientChooser.isHMD())
                {
                    fixBackgroundRect(PublicBackground.GetComponent<RectTransform>());
                }
            }
            else
            {
                PublicTitleText.color = DisabledPublicColor;
                NoPublicExperiences.SetActive(true);
                PublicBackground.SetActive(false);

                if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D || ClientChooser.isHMD())
                {
                    fixBackgroundRect(NoPublicExperiences.GetComponent<RectTransform>());
                }
            }
        }
    }

    /// <summary>
    /// Anchors the rect to the top edge, stretched across the full width with a top-left pivot, and
    /// gives it a height of 3000. On an HMD the image fills from the top to 64.4%, so about 1932 of
    /// the 3000 units are drawn.
    /// </summary>
    private static void fixBackgroundRect(RectTransform rect)
    {
        rect.pivot = new Vector2(0, 1);
        rect.sizeDelta = new Vector2(0, 3000);
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        if (ClientChooser.isHMD())
        {
            Image image = rect.gameObject.GetComponent<Image>();
            image.type = Image.Type.Filled;
            image.fillMethod = Image.FillMethod.Vertical;
            image.fillOrigin = (int)Image.OriginVertical.Top;
            image.fillAmount = 0.644f;
        }
    }
}

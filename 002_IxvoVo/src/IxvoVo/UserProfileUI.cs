/*
 * Edits the local player's display name, colour and tracking-area location as a draft. updateUI
 * copies the current values into both the original and new fields, and the UI callbacks change
 * only the new ones. confirmButtonClicked saves each value that differs, sends it to
 * MultiplayerManager when connected, then closes the panel the same way cancel does. Instance is
 * the copy that most recently ran Awake.
 */
using IxvoVo;
using IxvoVo.Multiplayer;
using ZENBEVIO.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo {
public class UserProfileUI : MonoBehaviour
{
    public static UserProfileUI Instance;

    public Dropdown PhysicalLocationDropdown;
    public Text PhysicalLocationLabel;
    public InputField NameField;
    public GameObject SelectionIndicator;

    private Color originalColor;
    public Color newColor;

    private string originalName;
    private string newName;
    private string originalLocation;
    private string newLocation;



    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void Awake()
    {
        Instance = this;
    }

    internal void updateUI()
    {
        Debug.Log("Updating User Profile UI start.");
        // Colour is reloaded only when a self player description exists; otherwise the previous
        // draft colour stays.
        if (MultiplayerManager.Instance.GetSelfPlayerDescription() != null)
        {
            newColor = originalColor = MultiplayerManager.Instance.GetSelfColor();
        }
        newName = originalName = NameField.text = MultiplayerManager.Instance.getSelfIdentifier();

        // The location controls are shown only when demosAndShows is set, but the location values
        // are loaded either way.
        if (Settings.demosAndShows)
        {
            PhysicalLocationDropdown.gameObject.SetActive(true);
            PhysicalLocationLabel.gameObject.SetActive(true);
        } else
        {
            PhysicalLocationDropdown.gameObject.SetActive(false);
            PhysicalLocationLabel.gameObject.SetActive(false);

        }
        
        newLocation = originalLocation = Settings.getTrackingAreaName();
        updateOptions(Settings.possibleTrackingAreas, Settings.getTrackingAreaName());
        Debug.Log("Updating User Profile UI end.");

    }

    public void Show()
    {
        if (SelectionIndicator != null)
        {
            SelectionIndicator.SetActive(false);
        }
        this.gameObject.SetActive(true);
        updateUI();
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    List<string> locationOptions = new List<string>();
    /// <summary>
    /// Selects the option that equals selectedOption, case-sensitively, and falls back to the last
    /// one. Example: areas {A, B, C} with "X" selects index 2; an empty array gives −1.
    /// selectedOption must not be null.
    /// </summary>
    public void updateOptions(string[] possibleTrackingAreas, string selectedOption)
    {
        PhysicalLocationDropdown.ClearOptions();
        locationOptions.Clear();
        locationOptions.AddRange(possibleTrackingAreas);
        PhysicalLocationDropdown.AddOptions(locationOptions);

        int trackingIndex = possibleTrackingAreas.Length-1;
        for (int i=0; i < possibleTrackingAreas.Length; i++)
        {
            if (selectedOption.Equals(possibleTrackingAreas[i]))
            {
                trackingIndex = i;
                break;
            }
        }
        PhysicalLocationDropdown.value = trackingIndex;
    }

    public void ColorClicked(ColorButton button)
    {
        newColor = button.color;
    }

    public void handleNameChanged()
    {
        newName = NameField.text;
    }

    public void handlePhysicalLocationDropdownChange()
    {
        // Indexes Settings.possibleTrackingAreas, so the dropdown must have been filled from that
        // same array by updateOptions.
        newLocation = Settings.possibleTrackingAreas[PhysicalLocationDropdown.value];
    }

    public void cancelButtonClicked()
    {
        Hide();
        ApplicationUIState.setUIState(UIState.RunningWithMenu);
    }

    public void confirmButtonClicked()
    {
        // A blank or whitespace-only name keeps the original name.
        if (string.IsNullOrEmpty(newName) || string.IsNullOrWhiteSpace(newName))
        {
            newName = originalName;
        }

        // The new name is always saved to PlayerPrefs. It goes to the server only when connected,
        // and to whichever sidebar UIs exist.
        if (!newName.Equals(originalName))
        {
            Debug.Log("UserProfile: Name changed to: " + newName);

            PlayerPrefs.SetString(MultiplayerManager.PREFS_PLAYER_NAME, newName);
            if (MultiplayerManager.Instance != null && MultiplayerManager.Instance.isConnected())
            {
                MultiplayerManager.Instance.setSelfIdentifier(newName);
            }

            if(DesktopUI.Instance != null)
            {
                DesktopUI.Instance.SideBarUI.AvatarNameText.GetComponent<Text>().text = newName;
            }
            
            if(HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.SideBarUI.AvatarNameText.GetComponent<Text>().text = newName;
            }
        }

        if (newColor != originalColor)
        {
            Debug.Log("UserProfile: Color changed to: " + newColor);

            // Only red, green and blue are stored; alpha is not saved.
            PlayerPrefs.SetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_R, newColor.r);
            PlayerPrefs.SetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_G, newColor.g);
            PlayerPrefs.SetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_B, newColor.b);          

            if (MultiplayerManager.Instance != null && MultiplayerManager.Instance.isConnected())
            {
                MultiplayerManager.Instance.UpdateSelfColor(newColor);
            }
        }

        if(newLocation != originalLocation)
        {
            Debug.Log("UserProfile: Physical Location changed to: " + newLocation);

            Settings.setTrackingAreaName(newLocation);

            if (MultiplayerManager.Instance != null && MultiplayerManager.Instance.isConnected())
            {
                MultiplayerManager.Instance.UpdatePlayerLocally(MultiplayerManager.Instance.getUniqueSelfId(), "trackingArea", newLocation);
                MultiplayerManager.Instance.UpdatePlayerOnServer(MultiplayerManager.Instance.getUniqueSelfId(), "trackingArea", newLocation);
            }
        }

        // Flushes the name, colour and any other PlayerPrefs writes to disk before the panel
        // closes.
        PlayerPrefs.Save();

        cancelButtonClicked();
    }
}
}

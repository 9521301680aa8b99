/*
 * Drives the options menu shown from the title bar. Show colours the avatar swatch from the
 * multiplayer self colour, or a fixed fallback, and reveals the settings item in demos-and-shows
 * mode. Hide closes every submenu before deactivating. On the first enable, a click listener is
 * hooked onto a scene object named "Scrim", so a tap outside the menu toggles it through the title
 * bar. The name and floor-height submenus copy the current value into their input field and keep a
 * backup string; the change handlers compare against that backup, so only real edits are applied
 * and an emptied field reverts. The settings submenu raises an initializing flag while it fills
 * its controls, so their change callbacks ignore those writes.
 */
using System;
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo;
using IxvoVo.Multiplayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;

public class OptionsMenuUIActions : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance, so other code reaches the menu through
    /// it.
    /// </summary>
    public static OptionsMenuUIActions Instance;

    /// <summary>
    /// Cleared after the first OnEnable, so the Scrim listener is added only once even though the
    /// menu is enabled many times.
    /// </summary>
    private bool addTrigger = true;
    /// <summary>
    /// Last accepted avatar name. AvatarNameInputFieldChanged compares against it to skip unchanged
    /// text and restores it when the field is emptied.
    /// </summary>
    private string backupText = "";
    /// <summary>
    /// Last accepted floor-height text, in inches. OverrideHeightInputFieldChanged uses it the same
    /// way.
    /// </summary>
    private string backupHeight = "";

    public ChangeNamePanel ChangeNameSubMenu;
    public OverrideHeightPanel OverrideHeightSubMenu;
    public SettingsPanel SettingsSubMenu;

    public InputField AvatarNameInputField;
    public InputField OverrideHeightInputField;
    public Toggle OverrideHeightToggleButton;
    public Image SelfColor;
    public Text HeightText;

    public Button AvatarColorButton;
    public Image AvatarColorImage;
    public Button ReCalibrationButton;
    public Button TutorialButton;
    public Button HelpAndSupportButton;
    public Button DragWorldButton;
    public Button RedoFloorButton;
    public Button OverrideFloorButton;

    // Additional items in the options menu. Only shows up in presenter mode.
    public GameObject SettingsMenuItem;
    public Dropdown QualityDropdown;
    public GameObject MemoryUsagePanel; 
    public Slider WorldTransparencySlider;          // From 0 to 100
    public Text AlphaValueText;
    public Toggle TransparentWorldToggle;

    // performance options button to bring up the performance options screen.
    public Button PerformanceOptionsButton;

    /// <summary>
    /// Head-height override stepped by IncreaseHeight and DecreaseHeight. It starts at 0 and has no
    /// bounds, so it can go negative.
    /// </summary>
    private int mCachedHeightOverride = 0;

    /// <summary>
    /// Looked up by name on the first enable and then cached.
    /// </summary>
    private GameObject Scrim;

    // Flag to know if we are initalizing the different options screens. This is used to pervent the
    // option specific functions from being called while initializing. If we are initalizing then
    // we can safely ignore any call backs from the UI elements.
    private bool initializing = false;

    private bool redoFloorClicked = false;

    private void Awake()
    {
        Instance = this;
    }

	public void Show()
	{
        // Stays false when not connected or when there is no self description; the fallback colour
        // is then used.
        bool found = false;
        this.gameObject.SetActive(true);

        if (MultiplayerManager.Instance.isConnected())
        {
            if (MultiplayerManager.Instance.GetSelfPlayerDescription() != null)
            {
                Color col = MultiplayerManager.Instance.GetSelfColor();
                AvatarColorImage.color = col;
                found = true;
            }
        }

        if (!found) // if no other color is found
        {
            AvatarColorImage.color = new Color(0.5f, 0.8f, 0.6f);
        }

        // Don't show the settings menu button in training mode but showin demo and presenter mode
        if (IxvoVo.Settings.demosAndShows)
        {
            // This class never deactivates the item, so once shown it stays visible for later Show
            // calls.
            SettingsMenuItem.SetActive(true);
        }
    }

    // Hide an appropriate pop-out submenu
    public void Hide() {
        // Both submenus and the settings panel are closed first, so reopening the menu does not
        // reveal a submenu left open.
        CloseChangeNamePanel();
        CloseOverrideHeightPanel();

        SettingsSubMenu.Close();

        this.gameObject.SetActive(false);
    }

    // Add an event trigger to hide the menu if there is a screen tap outside the menu. 
    private void OnEnable()
    {
        if (addTrigger)
        {
            if (Scrim == null)
            {
                // The lookup runs only while no Scrim has been cached.
                Scrim = GameObject.Find("Scrim");
            }

            // Cleared before the entry is added, so later enables skip this whole block.
            addTrigger = false;

            EventTrigger trigger = Scrim.GetComponent<EventTrigger>();
            var pointerdown = new EventTrigger.Entry();
            pointerdown.eventID = EventTriggerType.PointerClick;
            // The listener goes through the title bar's toggle, so a tap on the scrim closes the
            // open menu.
            pointerdown.callback.AddListener((eventData) => { TitleBarUIActions.Instance.ToggleOptionsMenu(); });
            trigger.triggers.Add(pointerdown);
        }

        // Runs on every enable, not only the first.
        LayoutMenuItemsForCurrentState();
	}

    private void LayoutMenuItemsForCurrentState()
    {
    }

    public void OpenProfile()
    {
        ApplicationUIState.setUIState(UIState.UserProfile);
    }

    public void IncreaseHeight()
    {
        // Each call moves the override by one and pushes it at once. From 0, two IncreaseHeight
        // calls send 1 then 2, and a DecreaseHeight after them sends 1.
        mCachedHeightOverride = mCachedHeightOverride + 1;
        MultiplayerManager.Instance.OverrideSelfHeadHeight(mCachedHeightOverride);
        if (HeightText != null)
        {
            // Concatenating with "" turns the int into its text.
            HeightText.text = "" + mCachedHeightOverride;
        }
    }

    public void DecreaseHeight()
    {
        mCachedHeightOverride = mCachedHeightOverride - 1;
        MultiplayerManager.Instance.OverrideSelfHeadHeight(mCachedHeightOverride);
        if (HeightText != null)
        {
            HeightText.text = "" + mCachedHeightOverride;
        }
    }

    public void Disconnect()
    {
    }

    public void transitionToScanEnvironment(bool redoFloor = false)
    {
        // Scene processing is stopped before the calibration geometry is hidden.
        IxvoVo.SceneManager.stopProcessingQueue();
        Calibration.hideVisibleGeometry();
    }

    public void CalibrationButtonClicked()
    {
        Debug.Log("OptionsMenuUIActions::CalibrationButtonClicked");
    }

    public void ChangeCalibrationMethodClicked()
    {
    }

    public void ShowTutorialView()
    {
    }

    public void OpenSupportPage()
    {
    }

    private void UpdateSelfColor()
    {
        PlayerDescription selfPlayer = MultiplayerManager.Instance.GetSelfPlayerDescription();
        if (selfPlayer != null && SelfColor != null)
        {
            // The first three colour components are used as red, green and blue; the
            // three-argument Color constructor gives full opacity.
            SelfColor.color = new UnityEngine.Color(selfPlayer.color[0], selfPlayer.color[1], selfPlayer.color[2]);
        }
    }

    public void SendLog()
    {
        ApplicationStateManager.Instance.SendErrorReport("User submitted");
    }

    public void AvatarNameButtonClicked()
    {
        // The panel is shown before the field is filled. The backup copies the current identifier,
        // so the change handler treats that text as unchanged.
        ChangeNameSubMenu.gameObject.SetActive(true);

        AvatarNameInputField.text = MultiplayerManager.Instance.getSelfIdentifier();
        backupText = AvatarNameInputField.text;
    }

    public void AvatarNameInputFieldChanged()
    {
        // Unchanged text returns without touching prefs or the multiplayer identity.
        if (!backupText.Equals(AvatarNameInputField.text))
        {
            // don't allow an empty avatar name
            if(AvatarNameInputField.text.Length == 0)
            {
                // An emptied field is refilled from the backup. Because the backup still differs
                // from the empty text that triggered this branch, the previous name is saved again
                // below.
                AvatarNameInputField.text = backupText;
            }

            // The name is written to prefs and flushed before the multiplayer identity is updated.
            // The backup then tracks the new name.
            PlayerPrefs.SetString(MultiplayerManager.PREFS_PLAYER_NAME, AvatarNameInputField.text);
            PlayerPrefs.Save();
            MultiplayerManager.Instance.setSelfIdentifier(AvatarNameInputField.text);
            backupText = AvatarNameInputField.text;
        }
    }

    public void CloseChangeNamePanel()
    {
        ChangeNameSubMenu.Close();
    }

    public void CloseOverrideHeightPanel()
    {
        OverrideHeightSubMenu.Close();
    }

    #region Settings Panel

    public void SettingsButtonClicked()
    {
        SettingsSubMenu.gameObject.SetActive(true);

        // While this flag is set, the toggle, slider and dropdown callbacks that fire on the
        // assignments below return early instead of changing the saved settings.
        initializing = true;

        GameObject camObject = ClientChooser.getMainCamera();
        // The alpha is scaled to a whole percent. For example, AlphaValue 0.35 gives 35 and the
        // label "35%". The int cast truncates, so 0.357 also gives 35.
        WorldTransparencySlider.value = (int) (camObject.GetComponent<SemiTransparentPass>().AlphaValue * 100);
        AlphaValueText.text = WorldTransparencySlider.value + "%";

        // The toggle mirrors the saved setting. The dropdown is always reset to index 1, which
        // QualityDropdownChanged maps to "Medium".
        TransparentWorldToggle.isOn = Settings.isWorldTransparent;
        QualityDropdown.value = 1;

        initializing = false;
    }

	#region World Transparency Controls
	public void TransparentWorldToggleClicked()
    {
        if (initializing)
            return;

        // The stored flag is flipped instead of reading the toggle's isOn. It stays in step with
        // the toggle because setup set the toggle from the flag while callbacks were suppressed.
        Settings.isWorldTransparent = !Settings.isWorldTransparent;
        // Persisted as the strings "True" or "False".
        PlayerPrefs.SetString("ICE_IS_WORLD_TRANSPARENT_KEY", (Settings.isWorldTransparent ? "True" : "False"));
        PlayerPrefs.Save();
    }

    public void TransparentWorldSliderChanged()
    {
        if (initializing)
            return;
    }

    public void BubbleMaskToggleClicked()
    {
        // Flips only the in-memory setting; nothing is written to prefs.
        Settings.isBubbleMaskEnabled = !Settings.isBubbleMaskEnabled;
    }

    public void MemoryUsageToggleClicked()
    {
        Settings.showMemoryUsage = !Settings.showMemoryUsage;
    }
	#endregion

	#region Option Buttons

	public void DragWorldButtonClicked()
    {
    }

    public void RedoFloorButtonClicked()
    {
    }
    public void OverrideFloorButtonClicked()
    {
        OverrideHeightSubMenu.gameObject.SetActive(true);

        // convert current offset to inches
        float heightInInches = EntityManager.Instance.getCamCalibrateToWSObject().transform.localPosition.y * ConversionUtilities.METERS_TO_INCHES;
        OverrideHeightInputField.text = "" + heightInInches;
        backupHeight = OverrideHeightInputField.text;
    }

    public void OverrideHeightToggleClicked()
    {
    }

    public void OverrideHeightInputFieldChanged()
    {
        if (!backupHeight.Equals(OverrideHeightInputField.text)) {

            // don't allow an empty value
            if(OverrideHeightInputField.text.Length == 0)
            {
                // An emptied field falls back to the last accepted height text.
                OverrideHeightInputField.text = backupHeight;
            }

            GameObject calibrationObject = EntityManager.Instance.getCamCalibrateToWSObject();
            Vector3 pos = calibrationObject.transform.localPosition;
            // The text is read as inches and converted back to meters. Only y is replaced, so x
            // and z keep their values.
            float height = float.Parse(OverrideHeightInputField.text);
            pos.y = height * ConversionUtilities.INCHES_TO_METERS;
            // Vector3 is a struct, so the position is copied, edited and assigned back; editing
            // pos alone would not move the object.
            calibrationObject.transform.localPosition = pos;
            // The backup tracks the applied text so an identical later edit is skipped.
            backupHeight = OverrideHeightInputField.text;
        }
    }
    #endregion

    public void QualityDropdownChanged()
    {
        if (initializing)
            return;

        // Index 1 maps to "Medium", 2 to "High", and any other index, including 0, to "Low".
        int val = QualityDropdown.value;
        string str = "Low";

        if(val == 1)
        {
            str = "Medium";
        }else if(val == 2)
        {
            str = "High";
        }

        IxvoVo.RenderingManager.setQualityLevel(str);
    }

    public void MeasuringToolButtonClicked()
    {
        // The options menu is closed before the measuring tool toggles.
        MobileUIRootActions.Instance.TitleBarUI.CloseOptionsMenu();
        MeasuringToolManager.Instance.toggleEnabled();
    }

    public void PerformanceOptionsButtonClicked()
    {
        // The performance screen is set to show no text and its options are flagged on before the
        // layout switches to fullscreen AR.
        PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.DoNotShowText;
        SceneAnalyzer.showPerformanceOptimizationOptions = true;
        MobileUIRootActions.Instance.TitleBarUI.CloseOptionsMenu();
        MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.ARFullscreen);
    }

    #endregion
}

/*
 * Routes clicks from VRInteractiveItem components on a connection form to Unity UI controls, and
 * chooses what to do by whether an XR device is enabled and active. In XR mode, clicks flip
 * toggles and open a canvas keyboard whose buttons are wired for VR clicks by a recursive walk.
 * Otherwise a system TouchScreenKeyboard opens, prefilled from PlayerPrefs, and Update copies its
 * text into whichever Text field was clicked last. ConnectButtonClicked closes any canvas
 * keyboards and passes both field texts to ClientChooser.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VRStandardAssets.Utils;

public class HandleVRInteraction : MonoBehaviour
{
    // VRInteractiveItems
    public VRInteractiveItem RelayToggleItem;
    public VRInteractiveItem ICEToggleItem;
    public VRInteractiveItem IPAddressInputFieldItem;
    public VRInteractiveItem HeightInputFieldItem;
    public VRInteractiveItem HeightInputFieldTextItem;
    public VRInteractiveItem IPAddressInputFieldTextItem;

    /// <summary>
    /// One system keyboard shared by both input fields; it is created on the first non-XR click and
    /// reactivated after that.
    /// </summary>
    TouchScreenKeyboard keyboard;
    /// <summary>
    /// Target that Update copies keyboard text into; each input-field handler reassigns it.
    /// </summary>
    private Text activeTextInputObject;

    /// <summary>
    /// Each Awake overwrites this, so with several instances it refers to the last one awakened.
    /// </summary>
    public static HandleVRInteraction Instance;

    void Awake()
    {
        Instance = this;
    }


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Outside XR the keyboard text is copied every frame, so the field changes while the user
        // types.
        if (!UnityEngine.XR.XRSettings.enabled || !UnityEngine.XR.XRSettings.isDeviceActive)
        {
            if (keyboard != null && activeTextInputObject != null)
            {
                activeTextInputObject.text = keyboard.text;
            }
        }
    }


    /// <summary>
    /// Every subscription here is removed in OnDisable, so re-enabling the component does not
    /// attach the handlers twice.
    /// </summary>
    void OnEnable()
    {
        RelayToggleItem.OnClick += HandleRelayOnClick;
        ICEToggleItem.OnClick += HandleICEOnClick;
        IPAddressInputFieldItem.OnClick += HandleIPAddressInputFieldOnClick;
        HeightInputFieldItem.OnClick += HandleHeightInputFieldOnClick;
        // The field and its Text child go to the same handler, so clicking either one opens the
        // keyboard.
        HeightInputFieldTextItem.OnClick += HandleHeightInputFieldOnClick;
        IPAddressInputFieldTextItem.OnClick += HandleIPAddressInputFieldOnClick;
    }


    void OnDisable()
    {
        RelayToggleItem.OnClick -= HandleRelayOnClick;
        ICEToggleItem.OnClick -= HandleICEOnClick;
        IPAddressInputFieldItem.OnClick -= HandleIPAddressInputFieldOnClick;
        HeightInputFieldItem.OnClick -= HandleHeightInputFieldOnClick;
        HeightInputFieldTextItem.OnClick -= HandleHeightInputFieldOnClick;
        IPAddressInputFieldTextItem.OnClick -= HandleIPAddressInputFieldOnClick;
    }


    void HandleRelayOnClick()
    {
        // Only do work if VR mode is enabled
        if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRSettings.isDeviceActive)
        {
            RelayToggleItem.GetComponent<UnityEngine.UI.Toggle>().isOn = !RelayToggleItem.GetComponent<UnityEngine.UI.Toggle>().isOn;
        }
    }

    private void HandleICEOnClick()
    {
        // Only do work if VR mode is enabled
        if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRSettings.isDeviceActive)
        {
            ICEToggleItem.GetComponent<UnityEngine.UI.Toggle>().isOn = !ICEToggleItem.GetComponent<UnityEngine.UI.Toggle>().isOn;
        }
    }

    /// <summary>
    /// Visits the given transform and then each descendant depth-first, giving every object that
    /// has a Button a VRInteractiveItem whose click is relayed to that Button.
    /// </summary>
    private void addRecursiveVRInteractiveItem(Transform child)
    {
        if(child != null)
        {
            if(child.GetComponent<Button>() != null)
            {
                child.gameObject.AddComponent<VRInteractiveItem>();
                Button button = child.GetComponent<Button>();
                // The lambda captures this call's own button, so each item submits its own Button.
                child.gameObject.GetComponent<VRInteractiveItem>().OnClick += () => handleButtonClick(button);
            }

            for(int i = 0; i < child.childCount; i++)
            {
                Transform grandChild = child.GetChild(i);
                addRecursiveVRInteractiveItem(grandChild);
            }
        }
    }

    private void handleButtonClick(Button b)
    {

        // A submit event makes the Button invoke its onClick, just as a keyboard or gamepad submit
        // would.
        PointerEventData pointerData = new PointerEventData(EventSystem.current);

        ExecuteEvents.Execute(b.gameObject, pointerData, ExecuteEvents.submitHandler);
    }

    void HandleIPAddressInputFieldOnClick()
    {
        // Do we open a text input field & keyboard
        if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRSettings.isDeviceActive)
        {
            // Assigned in both modes, but only the non-XR path has Update copy keyboard text into
            // it.
            activeTextInputObject = IPAddressInputFieldTextItem.GetComponent<UnityEngine.UI.Text>();

            IPAddressInputFieldItem.GetComponent<TalesFromTheRift.OpenCanvasKeyboard>().OpenKeyboard();

            GameObject canvasObj;
            // Looked up by name after OpenKeyboard runs, then every Button under it is made
            // clickable through VR.
            canvasObj = GameObject.Find("KeyboardCanvas");
            addRecursiveVRInteractiveItem(canvasObj.transform);
        }
        else
        {
            activeTextInputObject = IPAddressInputFieldTextItem.GetComponent<UnityEngine.UI.Text>();

            // Prefill comes from the ICEIPAddress preference; GetString returns an empty string
            // when the key is absent.
            string textStr = PlayerPrefs.GetString("ICEIPAddress");
            if (textStr == null)
            {
                textStr = "";
            }

            // Later clicks only reactivate the existing keyboard, which keeps its current text
            // instead of this field's saved value.
            if (keyboard == null)
            {
                keyboard = TouchScreenKeyboard.Open(textStr, TouchScreenKeyboardType.NumbersAndPunctuation, false, false, false, false, textStr);
            }
            else
            {
                if (keyboard != null && keyboard.active == false)
                {
                    keyboard.active = true;
                }
            }
        }
    }


    /// <summary>
    /// Same flow as the IP address handler, but for the height field and the HeadHeight preference.
    /// </summary>
    void HandleHeightInputFieldOnClick()
    {
        // Do we open a text input field & keyboard
        if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRSettings.isDeviceActive)
        {
            activeTextInputObject = HeightInputFieldTextItem.GetComponent<UnityEngine.UI.Text>();

            HeightInputFieldItem.GetComponent<TalesFromTheRift.OpenCanvasKeyboard>().OpenKeyboard();

            GameObject canvasObj;
            canvasObj = GameObject.Find("KeyboardCanvas");
            addRecursiveVRInteractiveItem(canvasObj.transform);
        }
        else
        {
            activeTextInputObject = HeightInputFieldTextItem.GetComponent<UnityEngine.UI.Text>();

            string textStr = PlayerPrefs.GetString("HeadHeight");
            if (textStr == null)
            {
                textStr = "";
            }

            if (keyboard == null)
            {
                keyboard = TouchScreenKeyboard.Open(textStr, TouchScreenKeyboardType.NumbersAndPunctuation, false, false, false, false, textStr);
            }
            else
            {
                if (keyboard != null && keyboard.active == false)
                {
                    keyboard.active = true;
                }
            }
        }
    }

    public void ConnectButtonClicked()
    {
        Debug.Log("Connect Button Clicked");
        // In XR mode the canvas keyboard is closed on both fields, skipping any field that has no
        // OpenCanvasKeyboard.
        if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRSettings.isDeviceActive)
        {
            TalesFromTheRift.OpenCanvasKeyboard openCanvasKeyboard;

            openCanvasKeyboard = IPAddressInputFieldItem.GetComponent<TalesFromTheRift.OpenCanvasKeyboard>();

            if (openCanvasKeyboard != null)
            {
                openCanvasKeyboard.CloseKeyboard();
            }

            openCanvasKeyboard = HeightInputFieldItem.GetComponent<TalesFromTheRift.OpenCanvasKeyboard>();

            if (openCanvasKeyboard != null)
            {
                openCanvasKeyboard.CloseKeyboard();
            }
        }

        // Runs in both modes and passes the displayed texts as entered, not the saved PlayerPrefs
        // values.
        ClientChooser.instance.onConnectClicked(IPAddressInputFieldTextItem.GetComponent<Text>().text, HeightInputFieldTextItem.GetComponent<Text>().text);
    }

    /// <summary>
    /// Does nothing when the IP text item or its Text component is absent.
    /// </summary>
    public void SetIpAddressText(string newText)
    {
        if (IPAddressInputFieldTextItem != null)
        {
            UnityEngine.UI.Text ipText = IPAddressInputFieldTextItem.GetComponent<UnityEngine.UI.Text>();
            if (ipText != null)
            {
                ipText.text = newText;
            }
        }
    }
}

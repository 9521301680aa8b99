/*
 * Bottom bar whose Stages and Users buttons switch the root UI between their panel and the AR
 * state, and which shows the connected user count. The static Instance is assigned in Awake, so
 * callers can reach the bar only after it has woken.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseBarUIActions : MonoBehaviour {
    public static BaseBarUIActions Instance;
    public static GameObject baseBar;

    [SerializeField]
    Button StagesButton;
    [SerializeField]
    Button UsersButton;
    [SerializeField]
    Text UsersCountText;
    
    /// <summary>
    /// Write-only; assigning a count displays it as text, e.g. 3 shows "3".
    /// </summary>
    public int ConnectedUsersCount { set { UsersCountText.text = value.ToString(); } }

    public void StagesButtonClicked() {
        // A second click while already in Stages returns to AR, so the button toggles; entering
        // also highlights it and calls the calibration destination-list fill with 0.
        if (MobileUIRootActions.Instance.CurrentState != MobileUIRootActions.UIState.Stages) {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.Stages);
            StagesButton.GetComponent<TogglableGraphic>().Focus();
            Calibration.Instance.fillVRDestinationsList(0);
        } else {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.AR);
        }
    }

    public void UsersButtonClicked() {
        if (MobileUIRootActions.Instance.CurrentState != MobileUIRootActions.UIState.Participants) {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.Participants);
            UsersButton.GetComponent<TogglableGraphic>().Focus();
        } else {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.AR);
        }
    }

    public void Show() {
        gameObject.SetActive(true);
        // Both buttons lose their highlight on show and hide, so no panel looks selected when the
        // bar reappears.
        StagesButton.GetComponent<TogglableGraphic>().UnFocus();
        UsersButton.GetComponent<TogglableGraphic>().UnFocus();
    }

    public void Hide() {
        gameObject.SetActive(false);
        StagesButton.GetComponent<TogglableGraphic>().UnFocus();
        UsersButton.GetComponent<TogglableGraphic>().UnFocus();
    }

    void Awake() {
        Instance = this;
    }

    void Start() {
        
    }
}

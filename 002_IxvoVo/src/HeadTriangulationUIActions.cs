using UnityEngine;

/// <summary>
/// Calibration screen that asks the user to turn in place.
/// </summary>
public class HeadTriangulationUIActions : MonoBehaviour {
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Show()
    {
        gameObject.SetActive(true);
        // The long duration keeps the hint up for as long as this screen is shown.
        MobileUIRootActions.Instance.displayInfo("Turn in place with device at eye level", 999999);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

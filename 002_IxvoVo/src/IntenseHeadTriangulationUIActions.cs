using UnityEngine;

/// <summary>
/// Calibration screen that asks the user to gaze at the targets.
/// </summary>
public class IntenseHeadTriangulationUIActions : MonoBehaviour
{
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
        MobileUIRootActions.Instance.displayInfo("Look at each target until it pops", 999999);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

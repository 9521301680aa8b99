/*
 * Panel hidden from its first frame and shown or hidden on request; its start button passes the
 * click to the shared Calibration instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class CalibrationUIActions : MonoBehaviour {

    public static CalibrationUIActions Instance;

    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Awake has already set Instance, so the panel stays reachable while inactive.
    /// </summary>
    void Start() {
        gameObject.SetActive(false);
    }

    void Update() {

    }


    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void CalibrationInfoStartButtonClicked() {
        Debug.Log("Calibrate button clicked!");
        Calibration.Instance.calibrationInfoStartButtonClicked();
    }
}

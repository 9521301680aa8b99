/*
 * Shows one of two calibration panels at a time. Both panel buttons call the same
 * HandControllerInput.stepCalibrationButtonClicked, so which step follows is decided there and not
 * here.
 */
using UnityEngine;

namespace IxvoVo {
public class SimpleCalibrationUI : MonoBehaviour
{
    public enum SimpleCalibrationStep
    {
        Step1,
        Step2
    }

    public GameObject Step1;
    public GameObject Step2;
    public void Show(SimpleCalibrationStep step)
    {
        this.gameObject.SetActive(true);

        // Each case sets both panels, so exactly one is active afterwards whatever was showing
        // before.
        switch (step)
        {
            case SimpleCalibrationStep.Step1:
                Step1.SetActive(true);
                Step2.SetActive(false);
                break;
            case SimpleCalibrationStep.Step2:
                Step1.SetActive(false);
                Step2.SetActive(true);
                break;
        }
    }

    public void Hide()
    {
        Step1.SetActive(false);
        Step2.SetActive(false);
        this.gameObject.SetActive(false);
    }
    public void Step1ButtonClicked()
    {
        HandControllerInput.stepCalibrationButtonClicked();
    }

    public void Step2ButtonClicked()
    {
        HandControllerInput.stepCalibrationButtonClicked();
    }
}
}

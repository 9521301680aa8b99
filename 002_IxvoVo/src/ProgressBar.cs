/*
 * Wraps a slider and a status label as a progress display reached through the static Instance.
 * Awake registers the instance and Start hides both controls. startProgress shows the slider with
 * a 0..goal range, updateProgress moves it, displayInfo shows a message, and stopProgress resets
 * and hides everything.
 */
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public static ProgressBar Instance;

    // Start is called before the first frame update
    void Start()
    {
        Slider.gameObject.SetActive(false);
        StatusText.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    void Awake()
    {
        Instance = this;
    }

    public void startProgress(int progressGoal)
    {
        Slider.gameObject.SetActive(true);
        // Unity's Slider clamps its value to this range, so startProgress(10) followed by
        // updateProgress(15) shows a full bar.
        Slider.maxValue = progressGoal;
        Slider.minValue = 0;

    }

    public void updateProgress(int currentProgress)
    {
        Slider.value = currentProgress;
    }

    public void stopProgress()
    {
        // The value is reset before hiding, so the next startProgress begins from an empty bar.
        Slider.value = 0;
        Slider.gameObject.SetActive(false);
        StatusText.text = "";
        StatusText.gameObject.SetActive(false);
    }

    internal void displayInfo(string message)
    {
        StatusText.text = message;
        StatusText.gameObject.SetActive(true);
    }

    public Text StatusText;
    public Slider Slider;
}

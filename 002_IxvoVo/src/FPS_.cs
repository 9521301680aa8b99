/*
 * Displays a smoothed frames-per-second count on the required Text, updated in LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FPS_ : MonoBehaviour
{

    Text text;
    float fps = 60.0f;

    void Awake()
    {
        text = GetComponent<Text>();
    }

    void LateUpdate()
    {

        // Zero frame time, for example with time scale 0, would divide by zero.
        if (Time.deltaTime <= 0f) return;
        // Longer frames weigh more: at 30 fps the weight is about 0.063, and at 60 fps about
        // 0.032.
        var dt = Time.deltaTime / (0.5f + Time.deltaTime);
        var currentFPS = 1.0f / Time.deltaTime;
        fps = Mathf.Lerp(fps, currentFPS, dt);
        text.text = Mathf.RoundToInt(fps) + "fps";

    }
}

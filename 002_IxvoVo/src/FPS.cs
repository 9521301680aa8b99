/*
 * Shows a smoothed frame rate on the required Text component after each frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FPS : MonoBehaviour {

    Text text;
    float fps = 60.0f;

    void Awake () {
        text = GetComponent<Text>();
    }

    void LateUpdate () {
       
        // Skips frames with zero time, for example when time is paused, which would divide by
        // zero.
        if (Time.deltaTime <= 0.0f) return;
        // The blend weight grows with frame time. At 60 fps it is about 0.032, so the reading
        // settles over roughly half a second.
        var dt = Time.deltaTime / (0.5f+Time.deltaTime) ;
        var currentFPS = 1.0f/ Time.deltaTime;
        fps = Mathf.Lerp(fps, currentFPS, dt);
        text.text = Mathf.RoundToInt(fps) + "fps";

    }
}

/*
 * Each frame, scales the object to height 1 and width equal to the screen aspect ratio.
 */
using UnityEngine;

public class AspectRatioAdjuster : MonoBehaviour
{

    // Update is called once per frame
    void Update()
    {
        Vector3 scale = this.gameObject.transform.localScale;
        scale.y = 1.0f;
        // The float cast avoids integer division: a 1920x1080 screen gives 1.78, not 1.
        scale.x = Screen.width / (float)Screen.height;
        this.gameObject.transform.localScale = scale;
    }
}

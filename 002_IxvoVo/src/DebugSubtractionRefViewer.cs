using UnityEngine;

public class DebugSubtractionRefViewer : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        Vector3 scale = this.gameObject.transform.localScale;
        // Y is kept as set, so x scales with it: y 2 on 1920x1080 gives x of about 3.56.
        scale.x = scale.y * Screen.width / Screen.height;
        this.gameObject.transform.localScale = scale;
    }
}

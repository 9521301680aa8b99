using UnityEngine;

/// <summary>
/// Empty marker component; it only tags objects.
/// </summary>
public class IgnoreTouchable : MonoBehaviour
{
    // Use this for initialization
    void Start() { }
    // Update is called once per frame
    void Update() { }
}

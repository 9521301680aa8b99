using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel that only closes itself.
/// </summary>
public class OverrideHeightPanel : MonoBehaviour
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}

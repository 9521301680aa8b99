/*
 * Unity component that records itself as the static Instance in Awake and shows or hides its own
 * object. currentAreaOfPlanes is a plain public float.
 */
using UnityEngine;

public class ScanEnvironmentUIActions : MonoBehaviour
{
    public static ScanEnvironmentUIActions Instance;

    public float currentAreaOfPlanes;

    void Awake()
    {
        Instance = this;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

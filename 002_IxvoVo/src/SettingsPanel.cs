/*
 * Unity component whose Close method deactivates the panel's own object.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{
    public void Close()
    {
        gameObject.SetActive(false);
    }
}

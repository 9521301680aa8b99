using UnityEngine;

public class DisconnectedUIActions : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// The only action on the disconnected screen is to quit the application.
    /// </summary>
    public void OnOkPressed()
    {
        Debug.Log("Disconnected button pressed.");
        Application.Quit();
    }

}

/*
 * Keeps one instance alive across scene loads, loads scenes asynchronously by build index, and
 * quits while Escape is held.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class SceneSwitch : MonoBehaviour
{
    private static SceneSwitch switchInstance;

    public void SwitchScene(int val) 
    {
        // A request for the active scene does nothing, so the scene is not reloaded.
        if (val == SceneManager.GetActiveScene().buildIndex)
        {
            return;
        }
        SceneManager.LoadSceneAsync(val);
    }

    private void Awake()
    {
        DontDestroyOnLoad(this);

        if (switchInstance == null)
        {
            switchInstance = this;
        }
        else
        {
            // A later copy, for example one from a scene loaded again, removes itself so that the
            // first instance stays.
            DestroyObject(gameObject);
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKey("escape"))
            Application.Quit();
    }
}

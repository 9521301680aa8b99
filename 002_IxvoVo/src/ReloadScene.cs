/*
 * Reloads the active scene by its build index, either from an on-screen Reload button or the R
 * key, both through Reload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class ReloadScene : MonoBehaviour
{
    private void OnGUI()
    {
        if (GUILayout.Button("Reload"))
        {
            Reload();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            Reload();
        }
    }

    private void Reload()
    {
        var scene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(scene.buildIndex);
    }
}

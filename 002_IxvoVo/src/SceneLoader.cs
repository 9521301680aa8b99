/*
 * Waits one second after Start, then loads the serialized scene asynchronously by name and polls
 * each frame until loading is done.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    [SerializeField]
    private string sceneName;

    private AsyncOperation loadingAO;

    void Start()
    {
        Debug.Log("Bootstrapping scene: " + sceneName + "...");
        StartCoroutine(BootstrapSceneAsync());
    }

    IEnumerator BootstrapSceneAsync()
    {
        yield return new WaitForSeconds(1);
        loadingAO = SceneManager.LoadSceneAsync(sceneName);

        while (!loadingAO.isDone)
        {
            yield return null;
        }
    }
}

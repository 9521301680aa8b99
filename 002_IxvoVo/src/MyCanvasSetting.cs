/*
 * Subscribes an empty handler to SceneManager.sceneLoaded while enabled and removes it on disable.
 * mySetting switches every active CanvasScaler to ScaleWithScreenSize.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class MyCanvasSetting : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }
    private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
    }
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    private void OnDisable()
    {
        // Pairs with OnEnable, so the static event does not keep calling into a disabled
        // component.
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    void mySetting()
    {
        CanvasScaler[] canvases = (CanvasScaler[])FindObjectsOfType(typeof(CanvasScaler));

        foreach (CanvasScaler mycanvase in canvases)
        {
            mycanvase.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        }
    }
}

/*
 * Fills the attached Dropdown with the names of renderingOptions, selects entry m, and sets the
 * main camera's rendering path whenever the choice changes. The chosen index stays in m and is
 * applied again after each scene load, so the choice carries across scenes while this component is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RenderingModeSwitch : MonoBehaviour
{

    public RenderingPath[] renderingOptions;
    Dropdown RenderingMode;

    public int m;

    // Use this for initialization
    void Start()
    {
        RenderingMode = gameObject.GetComponent<Dropdown>();

        RenderingMode.ClearOptions();

        List<string> dropOptions = new List<string>();

        foreach (RenderingPath ms in renderingOptions)
        {
            dropOptions.Add(ms.ToString());
        }

        // The options go in first: a dropdown with none ignores the value.
        RenderingMode.AddOptions(dropOptions);
        RenderingMode.value = m;
        // The listener reads the dropdown's current value, which is the newly chosen index.
        RenderingMode.onValueChanged.AddListener(delegate { SetPath(RenderingMode.value); });
    }
    void OnEnable()
    {

        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void OnDisable()
    {

        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // m must be a valid index into renderingOptions, and this includes its starting inspector
        // value.
        Camera.main.renderingPath = renderingOptions[m];
    }

    void SetPath(int i)
    {
        m = i;
        Camera.main.renderingPath = renderingOptions[m];
    }
}

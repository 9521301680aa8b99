/*
 * Singleton panel for the camera screenshot UI. Awake registers the instance and looks up the
 * "CameraResult" object, Start hides the panel, and the camera button starts a screenshot
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

public class CameraUIActions : MonoBehaviour
{
    public static CameraUIActions Instance = null;
    public static GameObject cameraResult;

    void Awake()
    {
        Instance = this;
        cameraResult = GameObject.Find("CameraResult");
    }

    public void Hide()
    {
        // Toggles the object held by the static Instance, which is the most recently awakened
        // CameraUIActions.
        Instance.gameObject.SetActive(false);
    }

    public void Show()
    {
        Instance.gameObject.SetActive(true);
    }

    void Start()
    {
        Hide();
    }

    // Update is called once per frame
    void Update()
    {

    }

    //------SCREENSHOTS-------
    IEnumerator scrubCameraToTextureCoroutine()
    {
        yield break;
    }

    public void CameraButtonClicked()
    {
        StartCoroutine(scrubCameraToTextureCoroutine());
    }
}

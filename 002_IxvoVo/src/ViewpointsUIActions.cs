/*
 * Shows or hides the viewpoints panel, which registers itself as the static Instance in Awake.
 * Show sets the title bar to "Viewpoints" before activating the panel.
 */
using IxvoVo;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewpointsUIActions : MonoBehaviour
{

    public GameObject ButtonPrefab;
    public GameObject ContentPanel;
    public GameObject GenericCalibrationButtonPrefab;

    public static ViewpointsUIActions Instance;

    private List<SelectableImageButton> viewpointButtons;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    public void Show()
    {
        ApplicationUIState.setTitleBarText("Viewpoints");
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

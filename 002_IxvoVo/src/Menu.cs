/*
 * Holds the Inspector-assigned prefabs and scene objects used to build the menu: button, toggle,
 * panel, separator and tooltip prefabs, the large, small and floating menu panels, and the popup,
 * tooltip and speed-text containers. Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoVo;

public class Menu : MonoBehaviour
{
    public GameObject MenuItemButtonPrefab;
    public GameObject MenuItemTogglePrefab;
    public GameObject MenuPanelPrefab;
    public GameObject HorizontalSeparatorPrefab;
    public GameObject VerticalSeparatorPrefab;
    public GameObject TooltipPrefab;
    public GameObject MenuPanel;
    public GameObject MenuBarLargePanel;
    public GameObject MenuBarSmallPanel;
    public GameObject MenuFloatingPanel;
    public GameObject PopupMenuParent;
    public GameObject TooltipParent;
    public GameObject SpeedTextPanel;
    public GameObject LargePanelMoreButton;
    public GameObject SmallPanelMoreButton;
    public GameObject FilterWarning;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

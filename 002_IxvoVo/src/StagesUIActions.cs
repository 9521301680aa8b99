/*
 * Opens and closes the stages panel. Desktop NORMAL_3D clients go through the desktop side bar,
 * clients with an HMD manager through the HMD side bar, and otherwise the panel's object is
 * toggled directly.
 */
using System.Collections.Generic;
using IxvoVo;
using IxvoVo.Multiplayer;
using ZENBEVIO.UI;
using UnityEngine;
using UnityEngine.UI;
using Multiplayer = IxvoVo.Multiplayer;

public class StagesUIActions : MonoBehaviour {
    ///<summary> Prefab for buttons </summary>
    public GameObject ButtonPrefab;

    ///<summary> Panel containing the buttons </summary>
    public GameObject ContentPanel;

    ///<summary> Prefab for generic calibration button </summary>
    public GameObject GenericCalibrationButtonPrefab;

    public static StagesUIActions Instance;

    private List<SelectableImageButton> stagesButtons;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
       
    }

	public void Show()
	{
        // Show opens both side bars when both exist, while Hide closes only one, trying desktop
        // first.
        if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
        {
            DesktopUI.Instance.SideBarUI.OpenContainerPanel();
        }
        if(HMDUIManager.Instance != null)
        {
            HMDUIManager.Instance.SideBarUI.OpenContainerPanel();
        }

        this.gameObject.SetActive(true);
	}

	public void Hide()
	{
       if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
        {
            DesktopUI.Instance.SideBarUI.CloseContainerPanel(true, this.gameObject);
        }
        else if(HMDUIManager.Instance != null)
        {
            HMDUIManager.Instance.SideBarUI.CloseContainerPanel(true, this.gameObject);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}

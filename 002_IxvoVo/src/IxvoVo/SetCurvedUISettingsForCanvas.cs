/*
 * Sets the CurvedUI control method on this GameObject's CurvedUISettings at startup: Oculus
 * clients get OCULUSVR, SteamVR clients get STEAMVR_LEGACY, and any other client keeps the
 * configured method. On head-mounted clients the canvas is also passed to
 * HMDUIManager.addTouchableToAllComponents.
 */
using UnityEngine;
using IxvoVo;
using CurvedUI;

namespace IxvoVo {
public class SetCurvedUISettingsForCanvas : MonoBehaviour
{

    public UIState[] IgnoreRaycastInTheseStates;
    // Start is called before the first frame update
    void Start()
    {
        if (ClientChooser.isOculusClient())
        {
            GetComponent<CurvedUISettings>().ControlMethod = CurvedUIInputModule.CUIControlMethod.OCULUSVR;
        }else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
        {
            GetComponent<CurvedUISettings>().ControlMethod = CurvedUIInputModule.CUIControlMethod.STEAMVR_LEGACY;
        }

        if (ClientChooser.isHMD())
        {
            HMDUIManager.addTouchableToAllComponents(transform);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
}

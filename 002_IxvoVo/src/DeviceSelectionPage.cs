/*
 * First chooser page, where the user picks the desktop 3D client or the VR client. Both choices
 * are ignored once the beta has expired.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using IxvoVo;

public class DeviceSelectionPage : ClientChooserPage
{
    public void Normal3DClientModeClicked()
    {
        if (ClientChooserPanel.isExpired)
        {
            return;
        }
        XRSettings.enabled = false;
        ClientChooser.setupClient(ClientChooser.ClientType.NORMAL_3D);
        // A queued deep link takes priority over opening the Discovery screen.
        if (DeepLinkManager.Instance.HasQueuedDeepLink())
        {
            DeepLinkManager.Instance.ProcessQueuedDeepLink();
            return;
        }
        ApplicationUIState.setUIState(UIState.Discovery);
    }

    public void VRClientModeClicked()
    {
        if (ClientChooserPanel.isExpired)
        {
            return;
        }
        // XR is enabled before the device check and turned off again if no headset is present, so
        // a failed check leaves the desktop mode active.
        XRSettings.enabled = true;

        if (VRUtilities.isVRDeviceConnectedAndPresent())
        {
            Context.TransitionToPage(ClientChooserPanel.Page.VRConnectionSuccess);
        }
        else
        {
            XRSettings.enabled = false;
            Context.TransitionToPage(ClientChooserPanel.Page.VRConnectionFailed);
        }
    }
}

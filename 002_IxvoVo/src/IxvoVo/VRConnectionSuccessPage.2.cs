using UnityEngine;
using IxvoVo;

namespace IxvoVo {
public class VRConnectionSuccessPage : ClientChooserPage { 


   public void ContinueButtonClicked(){
      // this is required to turn on the XR Device capabilities
      UnityEngine.XR.XRSettings.enabled = true;

      Debug.Log("XR model = " + UnityEngine.XR.XRDevice.model);
      // setup the branch of HMD code based on which VR device is detected, this will load a Oculus or SteamVR prefab
      string model = UnityEngine.XR.XRDevice.model.ToLower();
      // The model string was lowered above, so these matches ignore case. Any other model,
      // including an empty one, falls through to the SteamVR client.
      if(model.Contains("oculus") || model.Contains("rift")){
         ClientChooser.setupClient(ClientChooser.ClientType.OCULUS_RIFT);
      }
      else{
         // this is for DeviceType in ClientState, so we can detect the device type over there

         // this sets the ClientState Device type:
         IxvoVo.Settings.deviceType = IxvoVo.Multiplayer.DeviceType.VR;

         // not sure if SteamVR will be the "model" for Vive or WindowsMR devices...
         if(model.Contains("windows") && model.Contains("mixed") && model.Contains("reality")){
            IxvoVo.Settings.deviceType = IxvoVo.Multiplayer.DeviceType.WindowsMixedReality;
         }
         else if(model.Contains("vive")){
            IxvoVo.Settings.deviceType = IxvoVo.Multiplayer.DeviceType.Vive;
         }
         ClientChooser.setupClient(ClientChooser.ClientType.STEAMVR);
      }

      // a deep link waiting to be opened takes over from the discovery page
      if(DeepLinkManager.Instance.HasQueuedDeepLink()){
         DeepLinkManager.Instance.ProcessQueuedDeepLink();
         return;
      }

      ApplicationUIState.setUIState(UIState.Discovery);
   }

}

}

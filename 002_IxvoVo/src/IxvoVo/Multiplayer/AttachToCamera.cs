/*
 * Makes this object follow a camera: each frame it looks up the camera object for the current
 * client type and keeps it in a static field. It then copies that camera's rotation, and either
 * its position or, for windowed AR clients, a head position estimated from it.
 */
using IxvoVo.Multiplayer;

using UnityEngine;

namespace IxvoVo.Multiplayer
{
	public class AttachToCamera : MonoBehaviour
	{
		/// <summary>
		/// Shared by every instance. Once set, it is reused and never looked up again, even if
		/// another client type would pick a different camera.
		/// </summary>
		private static GameObject cameraGameObject;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{            
			switch (ClientChooser.GetClientType())
			{
				case ClientChooser.ClientType.NORMAL_3D:
				case ClientChooser.ClientType.DUMMY_OPTITRACK:
				// Unlisted client types fall through to the same "Camera" lookup as the normal 3D
				// and dummy Optitrack clients.
				default:
					if (cameraGameObject == null)
					{
						cameraGameObject = GameObject.Find("Camera");
					}
					break;
				case ClientChooser.ClientType.STEAMVR:
					// While the field is still null, the lookup is retried every frame.
					if (cameraGameObject == null)
					{
						cameraGameObject = GameObject.Find("Camera (eye)");
					}
					break;
				case ClientChooser.ClientType.ANDROID_TANGO:
					if (cameraGameObject == null)
					{
						cameraGameObject = GameObject.Find("Tango Camera");
					}
					break;
				case ClientChooser.ClientType.ANDROID_AR:
					if (cameraGameObject == null)
					{
						cameraGameObject = GameObject.Find("First Person Camera");
					}
					break;

				case ClientChooser.ClientType.RIFT_OPTITRACK:
				case ClientChooser.ClientType.OCULUS_RIFT:
				case ClientChooser.ClientType.ANDROID_VR:
					if (cameraGameObject == null)
					{
						cameraGameObject = ClientChooser.getMainCamera();
					}
					break;
				case ClientChooser.ClientType.WMR:
					if(cameraGameObject == null)
	                {
						cameraGameObject = GameObject.Find("MixedRealityCamera");
					}
					break;

			}
			
			// Rotation is copied unchanged in both branches; only the position source differs.
			if(ClientChooser.isWindowedARClient())
	        {
				Vector3 headPos = MultiplayerManager.Instance.EstimateHeadPosition(cameraGameObject.transform.position, cameraGameObject.transform.rotation);
				this.transform.position = headPos;
			} else
	        {
				this.transform.position = cameraGameObject.transform.position;
			}

			this.transform.rotation = cameraGameObject.transform.rotation;
			
		}
	}
}

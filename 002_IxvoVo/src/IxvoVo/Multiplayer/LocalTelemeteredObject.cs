/*
 * Reports this object's pose as telemetry each frame while ShouldTransmit is set. Update may
 * replace the height, then re-expresses the pose relative to the entity root and skips unchanged
 * poses for up to five seconds. It then converts the pose through matrices into the ICE frame
 * before passing it to UpdateTelemetryData.
 */
using System;
using System.Diagnostics.SymbolStore;
using IxvoVo.Multiplayer;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SocialPlatforms.Impl;

namespace IxvoVo.Multiplayer
{
	public class LocalTelemeteredObject : TelemeteredObject
	{

	    public bool ShouldTransmit = true;

		private Vector3 lastPosition ;
		private Quaternion lastOrientation;
		private float lastTime = 0;
		public void Initialize(ushort nodeIndex, bool originalContent = true)
		{
			Debug.Log("Initialising LocalTelemeteredObject with originalContent = " + originalContent);
			base.Initialize(nodeIndex, originalContent, 0.7f);
		}

		override public void Update()
		{
			if(ShouldTransmit) { 
			 Vector3 position = this.transform.position;
			 Quaternion orientation = this.transform.rotation;
			

			// This applies only when a height override is set and effectorId is 0. The y value
			// becomes the override plus the ICEscapes origin height, plus the current VR
			// destination's floor height when one is selected.
			if (this.heightOverride!=0.0f && this.effectorId==0)
			{
			GameObject icescapesOrigin = ICEscapesManager.Instance.getIceScapesOriginObject();
			float height=this.heightOverride + icescapesOrigin.transform.position.y;
						if (EntityManager.Instance.CurrentVRDestId != -1)
						{
							VRDestination vrd=EntityManager.Instance.getVRDestination(EntityManager.Instance.CurrentVRDestId);
							if (vrd!=null)
	                            {
								height += vrd.floorHeight;
							}
						}
			position.y = height;
	        }
	        // Find entity root GO:
	        if(EntityManager.Instance != null && EntityManager.Instance.getIceEntitiesRootObject() != null) {
				Transform entityRoot = EntityManager.Instance.getIceEntitiesRootObject().transform;
	            position = entityRoot.InverseTransformPoint(position);

	            // Compute relative orientation
	            orientation = Quaternion.LookRotation(entityRoot.InverseTransformDirection(this.transform.forward), entityRoot.InverseTransformDirection(this.transform.up));
	        }

			// Unchanged poses are still resent every five seconds; for example, a still object
			// last sent at time 10 is sent again once Time.time reaches 15.
			if (lastPosition.Equals(position) && lastOrientation.Equals(orientation) && (Time.time - lastTime) < 5.0f )
			{
				// We haven't moved, and it hasn't been too long since updating the entities (in case something weird happens)
				return;
			}
			lastTime = Time.time;
			lastPosition = position;
			lastOrientation = orientation;
			Matrix4x4 m = Matrix4x4.TRS(position,orientation,new Vector3(1,1,1));
			Matrix4x4 Xrot90 = Matrix4x4.TRS(new Vector3(0,0,0), Quaternion.Euler(90, 0,0), new Vector3(1, 1, 1));
			Matrix4x4 Zrot180 = Matrix4x4.TRS(new Vector3(0,0,0), Quaternion.Euler(0,0,180), new Vector3(1, 1, 1));
			
			// Post-multiplying applies the fixed Z 180 and X 90 degree rotations in the object's
			// local frame, so only orientation changes and the translation of m is kept.
			Matrix4x4 n = m * Zrot180 *Xrot90;
			// Unity to ICE matrix (free)
			n =  TransformationUtilities.getUnityToICEMatrix() * n;


			position = TransformationUtilities.ExtractTranslationFromMatrix(ref n);
			orientation = TransformationUtilities.ExtractRotationFromMatrix(ref n);


			UpdateTelemetryData(DateTime.UtcNow, position, orientation, false);
		}
	}
	}
}

/*
 * Holds one video trigger's entity, URL, zone and spawned object. It tests points against the zone
 * in the horizontal plane and forwards visual state changes to the object's Transporter component.
 */
using UnityEngine;

namespace IxvoVo
{
	public class VideoTrigger
	{
		private long mEntityId;
		private string mUrl;
		private Vector3 mPosition;
		private float mRadius;

		private GameObject mTriggerObject;

		public long EntityId { get { return mEntityId;} }
		public string VideoURL { get { return mUrl; }}

		public VideoTrigger(long entityId, string url, float x, float y, float z, float radius, GameObject triggerObject)
		{
			mEntityId = entityId;
			mUrl = url;
			// The y coordinate is dropped, so the zone is a cylinder around a vertical axis, and
			// IsPointInside zeroes the point's y to match. Example: centre (0,0,0), radius 2,
			// scalar 0.5: a point at (1,5,0) is inside at distance 1.
			mPosition = new Vector3(x, 0, z);
			mRadius = radius;
			mTriggerObject = triggerObject;
		}

		public bool IsPointInside(Vector3 point, float radiusScalar)
		{
			point.y = 0;
			Vector3 dV = (point - mPosition);
			if(dV.magnitude <= mRadius * radiusScalar)
			{
				return true;
			}

			return false;
		}

		public void StartIdleVFX()
		{
			mTriggerObject.GetComponent<Transporter>().StartIdleVFX();
		}

		public void StartActivation()
		{
			mTriggerObject.GetComponent<Transporter>().Activate();
		}

		public void StopActivation()
		{
			mTriggerObject.GetComponent<Transporter>().Deactivate();
		}

		public void SetVisible(bool visible)
		{
			mTriggerObject.SetActive(visible);
		}

		public void Destroy()
		{
			Object.Destroy(mTriggerObject);
		}
	}
}

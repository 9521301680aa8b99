/*
 * Immutable entity id, position and orientation, written as a dragged-entity telemetry sample and
 * rebuilt from received ones.
 */
using System;
using UnityEngine;
using OVR;
using Random = UnityEngine.Random; 

namespace IxvoVo.Multiplayer
{
	public class EntityDragDatum
	{
		public readonly long entityId;
		public readonly Vector3 position;
		public readonly Quaternion orientation;

		public EntityDragDatum(long entityId, Vector3 position, Quaternion orientation)
		{
			this.entityId = entityId;
			this.position = position;
			this.orientation = orientation;
		}
	}
}

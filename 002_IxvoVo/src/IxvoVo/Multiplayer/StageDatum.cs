/*
 * Immutable stage sample: a stage id plus position and rotation, which are serialised only when
 * the id is -999.
 */
using System;
using UnityEngine;
using OVR;
using Random = UnityEngine.Random; 

namespace IxvoVo.Multiplayer
{
	public class StageDatum
	{
		public readonly long stageId;
		public readonly Vector3 pos;
		public readonly Quaternion rot;

		public StageDatum(long stage, Vector3 pos, Quaternion rot)
		{
			this.stageId = stage;
			this.pos = pos;
			this.rot = rot;
		}
	}
}

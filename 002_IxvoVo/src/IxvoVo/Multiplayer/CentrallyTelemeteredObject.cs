/*
 * Initializes a telemetered object for a remote source: the base gets the index and a fixed 0.1,
 * and the source identifier is stored.
 */
using IxvoVo.Multiplayer;
using UnityEngine;

namespace IxvoVo.Multiplayer
{
	public class CentrallyTelemeteredObject : TelemeteredObject
	{
		private long sourceIdentifier;
		private ushort sourcePort;
		private ushort objectIndex;

		public void Initialize(long sourceIdentifier, ushort objectIndex, bool originalContent = false)
		{
			base.Initialize(objectIndex, originalContent, 0.1f);
			this.sourceIdentifier = sourceIdentifier;
			this.objectIndex = objectIndex;
		}
	}
}

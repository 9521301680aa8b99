/*
 * Orientation as byte flags. The rotations use the low two bits (Rotation_270 = 3), so
 * HasFlag(Rotation_90) is also true for Rotation_270, and Mirror = 8 is OR-ed on top, as in
 * Rotation_90 | Mirror = 9.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;

    [ExtDoc(123)]
    [System.Flags]
    public enum Orientation : byte {

        [ExtDoc(124)]
		Rotation_0 = 0,

        [ExtDoc(125)]
		Rotation_90 = 1 << 0,

        [ExtDoc(126)]
		Rotation_180 = 1 << 1,

        [ExtDoc(127)]
		Rotation_270 = 1 << 0 | 1 << 1,

		Mirror = 1 << 3

	}
}

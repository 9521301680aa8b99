/*
 * Exposure modes stored as a byte: AutoExpose = 0 and Locked = 1.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;

    [CoreDoc(39)]
    public enum ExposureMode : byte {

        [CoreDoc(40)]
        AutoExpose = 0,

        [CoreDoc(41)]
		Locked = 1

	}
}

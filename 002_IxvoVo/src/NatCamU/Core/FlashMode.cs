/*
 * Flash modes stored as a byte, Auto = 0, On = 1 and Off = 2, so a default value reads as Auto.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;

    [CoreDoc(45)]
    public enum FlashMode : byte {

        [CoreDoc(46)]
		Auto = 0,

        [CoreDoc(47)]
		On = 1,

        [CoreDoc(48)]
		Off = 2,

	}
}

/*
 * Camera facing stored as a byte; Rear is 0, so it is the default value.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;

    [CoreDoc(42)]
    public enum Facing : byte {
        [CoreDoc(43)]
        Rear,

        [CoreDoc(44)]
        Front
    }
}

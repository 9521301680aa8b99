/*
 * Focus modes as byte flags in which each stronger mode contains the weaker one: SoftFocus = 6
 * includes AutoFocus = 2, and MacroFocus = 14 includes both. As a result, HasFlag(AutoFocus) is
 * true for all three.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;

    [CoreDoc(49)]
    [System.Flags]
    public enum FocusMode : byte {

        [CoreDoc(50)]
		Off = 0,

        [CoreDoc(51)]
		TapToFocus = (1 << 0),

        [CoreDoc(52)]
		AutoFocus = (1 << 1),

        [CoreDoc(53, 1)]
        SoftFocus = AutoFocus | (1 << 2),

        [CoreDoc(54, 2)]
        MacroFocus = SoftFocus | (1 << 3)

	}
}

/*
 * Resolution presets stored as a byte with implicit ordinals from HD = 0 to LowestResolution = 4;
 * inserting a member renumbers every later one.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;


    [CoreDoc(61)]
    public enum ResolutionPreset : byte {

        [CoreDoc(62)]
        HD,

        [CoreDoc(63)]
		FullHD,

        [CoreDoc(64)]
        HighestResolution,

        [CoreDoc(65)]
		MediumResolution,

        [CoreDoc(66)]
		LowestResolution

	}
}

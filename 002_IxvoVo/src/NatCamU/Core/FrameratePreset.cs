/*
 * Framerate presets stored in a byte with values from 15 to 240; a value above 255 would not fit
 * the byte type.
 */
using UnityEngine;

namespace NatCamU.Core {

	using Utilities;
    
    [CoreDoc(55)]
    public enum FrameratePreset : byte {

        [CoreDoc(56)]
        Default = 30,

        [CoreDoc(57)]
        Smooth = 60,

        [CoreDoc(58)]
        SlowMotion = 120,

        [CoreDoc(59)]
        HighestFramerate = 240,

        [CoreDoc(60)]
        LowestFramerate = 15

    }
}

using UnityEngine;
using UnityEngine.Rendering;

namespace BeautifyEffect {
    // Pre-rendering callback
    public enum BEAUTIFY_PRERENDER_EVENT {
        OnPreCull,
        OnPreRender
    }

    // Event signature triggered when the focus is being evaluated
    public delegate float OnBeforeFocusEvent (float currentFocusDistance);

    // Beautify quality
    public enum BEAUTIFY_QUALITY {
        BestQuality,
        BestPerformance,
        Basic
    }

    // Preset
    public enum BEAUTIFY_PRESET {
        /// <summary>
        /// Presets step by 10 and Custom is 999, so the values are not indexes; casting 0 to 3
        /// yields no named preset.
        /// </summary>
        Soft = 10,
        Medium = 20,
        Strong = 30,
        Exaggerated = 40,
        Custom = 999
    }

    // Tone mapping operator
    public enum BEAUTIFY_TMO {
        /// <summary>
        /// ACES is 10, not 1, so a check for 1 matches neither member.
        /// </summary>
        Linear = 0,
        ACES = 10
    }
}

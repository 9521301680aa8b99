// Stand-in for the Beautify camera effect and the Jiffycrew line effect (BeautifyEffect); its enums are in
// 002_IxvoVo/src/BeautifyEffect. Post-processing is not rendered here: the settings are only kept.
using UnityEngine;

namespace BeautifyEffect
{
    public class Beautify : MonoBehaviour
    {
        public bool bloom, anamorphicFlares, depthOfField, depthOfFieldAutofocus, nightVision, thermalVision;
        public float bloomIntensity, bloomThreshold, anamorphicFlaresIntensity, anamorphicFlaresThreshold;
        public float depthOfFieldAperture, depthOfFieldFocalLength;
    }

    public class JiffycrewPPLine : MonoBehaviour { }
}

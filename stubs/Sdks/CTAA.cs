// Stand-in for the CTAA temporal anti-aliasing camera effects: post-processing is not rendered here.
using UnityEngine;

public class CTAA_PC : MonoBehaviour
{
    public bool CTAA_Enabled = true;
    public bool AntiShimmerMode;
}

public class CTAAVR_OCULUS : MonoBehaviour
{
    public int TemporalStability;
}

public class CTAAVelocity_Oculus : MonoBehaviour { }
public class CTAAVRJitter_Oculus : MonoBehaviour { }

/*
 * Animates a head-triangulation target. The inner ring spins continuously. The outer ring pulses
 * once after the first hover, and SetProgress can shrink it to show progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntenseHeadTriangulationTarget : MonoBehaviour
{
    public GameObject OuterRing;
    public GameObject InnerRing;
    /// <summary>
    /// -1 means not hovered; OnHover records only the first hover time until EndHover resets it.
    /// </summary>
    private float hoverStartTime = -1;

    public float SpinSpeed;
    public float PulseScale;
    public float PulseTime;

    private float outerRingNormalScale;

    void Start()
    {
        if (OuterRing != null)
        {
            outerRingNormalScale = OuterRing.transform.localScale.x;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (InnerRing != null)
        {
            // Spins about the local z axis by SpinSpeed degrees per second.
            InnerRing.transform.Rotate(new Vector3(0, 0, SpinSpeed * Time.deltaTime));
        }

        if (hoverStartTime > 0 && OuterRing != null)
        {
            float progress = (Time.time - hoverStartTime) / PulseTime;
            if (progress <= 1)
            {
                // The parabola peaks at normal + PulseScale when progress is 0.5 and is 0.25 lower
                // at both ends. When progress passes 1, the last scale stays in place.
                float newScale =
                    outerRingNormalScale + PulseScale - Mathf.Pow(progress - 0.5f, 2);
                OuterRing.transform.localScale = new Vector3(newScale, newScale, 1);
            }
        }
    }

    public void SetProgress(float progress)
    {
        if (OuterRing != null)
        {
            // Scale falls linearly from 2 at progress 0 to 0 at progress 1.
            OuterRing.transform.localScale = new Vector3(2 * (1 - progress), 2 * (1 - progress), 1);
        }
    }

    public void OnHover()
    {
        if (hoverStartTime < 0)
        {
            hoverStartTime = Time.time;
        }
    }

    public void EndHover()
    {
        hoverStartTime = -1;
    }
}

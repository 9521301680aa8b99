/*
 * Line-join modes, segment-type and spline bit values, and serializable min/max ranges used by a
 * line renderer.
 */
using System;

namespace DigitalRuby.FastLineRenderer
{
    public enum FastLineRendererLineJoin
    {
        None,
        AdjustPosition,
        AttachToPrevious,
        Round
    }

    /// <summary>
    /// The values are distinct powers of two with no member at 1, so they can be OR-ed together
    /// (Full | EndCap = 10) even though the enum lacks a Flags attribute.
    /// </summary>
    public enum FastLineRendererLineSegmentType
    {
        None = 0,
        Full = 2,
        StartCap = 4,
        EndCap = 8,
        RoundJoin = 16
    }

    /// <summary>
    /// Also bit values, so ClosePath | StartCap = 3.
    /// </summary>
    public enum FastLineRendererSplineFlags
    {
        None = 0,
        ClosePath = 1,
        StartCap = 2,
        EndCap = 4
    }

    /// <summary>
    /// Serializable, so Unity can store and edit the pair; nothing here enforces Minimum &lt;=
    /// Maximum.
    /// </summary>
    [Serializable]
    public struct RangeOfFloats
    {
        public float Minimum;
        public float Maximum;
    }

    [Serializable]
    public struct RangeOfIntegers
    {
        public int Minimum;
        public int Maximum;
    }
}

/*
 * Holds the settings that describe lines for the fast line renderer: a serializable group of
 * points with shared look and join options, and a per-line property object. A group's Default()
 * fills in a usable starting look, while FastLineRendererProperties carries the start, end,
 * radius, color, glow and join of one line along with an internal attribute vector. Every field of
 * the property object is a value type, so Clone yields a copy that shares no state with its
 * source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DigitalRuby.FastLineRenderer
{
    #region Demo code

    /// <summary>
    /// One group of points drawn with shared settings; Offset is added to every point, and
    /// Continuous decides whether points chain into one line or pair up into separate segments.
    /// </summary>
    [Serializable]
    public struct LineGroupList
    {
        [Tooltip("Description. Not saved when built.")]
        public string Description;
        [Tooltip("Offset for all lines in this group")]
        public Vector3 Offset;
        [Tooltip("Line radius"), Range(0.01f, 100.0f)]
        public float LineRadius;
        [Tooltip("Line color")]
        public Color32 LineColor;
        [Tooltip("Glow width multiplier"), Range(0.0f, 64.0f)]
        public float GlowWidthMultiplier;
        [Tooltip("Glow intensity"), Range(0.0f, 4.0f)]
        public float GlowIntensity;
        [Tooltip("Whether to add a start cap")]
        public bool AddStartCap;
        [Tooltip("Whether to add an end cap")]
        public bool AddEndCap;
        [Tooltip("Join type")]
        public FastLineRendererLineJoin LineJoin;
        [Tooltip("Continuous. If true, line points append. If false, every two points is an individual line.")]
        public bool Continuous;
        [ReorderableList("List of points for the lines.")]
        public ReorderableList_Vector3 Points;

        /// <summary>
        /// Fields not named in the initializer keep their C# defaults, so Offset is the zero
        /// vector, Description is null and the glow width is zero.
        /// </summary>
        public static LineGroupList Default()
        {
            return new LineGroupList
            {
                LineRadius = 2.0f,
                LineColor = Color.green,
                GlowWidthMultiplier = 0.0f,
                GlowIntensity = 0.4f,
                AddStartCap = true,
                AddEndCap = true,
                LineJoin = FastLineRendererLineJoin.Round,
                Continuous = true
            };
        }
    }

    #endregion Demo code

    #region Renderer

    /// <summary>
    /// Line rendering properties
    /// </summary>
    public class FastLineRendererProperties
    {
        /// <summary>
        /// Only the x component is read or written in the shown code, through LinePixelWidth; it
        /// starts at 1 and the other three stay zero.
        /// </summary>
        internal Vector4 lineAttributes = new Vector4(1.0f, 0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Start point of line
        /// </summary>
        public Vector3 Start;

        /// <summary>
        /// End point of line
        /// </summary>
        public Vector3 End;

        /// <summary>
        /// Line radius
        /// </summary>
        public float Radius = 4.0f;

        /// <summary>
        /// Color
        /// </summary>
        public Color32 Color = UnityEngine.Color.white;

        /// <summary>
        /// Width of glow around line
        /// </summary>
        public float GlowWidthMultiplier = 4.0f;

        /// <summary>
        /// Glow intensity
        /// </summary>
        public float GlowIntensityMultiplier = 0.5f;

        /// <summary>
        /// Line join type
        /// </summary>
        public FastLineRendererLineJoin LineJoin = FastLineRendererLineJoin.AdjustPosition;

        /// <summary>
        /// Line segment type
        /// </summary>
        public FastLineRendererLineSegmentType LineType = FastLineRendererLineSegmentType.Full;

        /// <summary>
        /// Make a copy of this line properties object
        /// </summary>
        /// <returns>Copy</returns>
        public FastLineRendererProperties Clone()
        {
            // Vector4, Vector3, Color32 and the enums are structs, so each assignment copies the
            // value and later edits to either object do not reach the other.
            return new FastLineRendererProperties()
            {
                Start = Start,
                End = End,
                Radius = Radius,
                Color = Color,
                GlowWidthMultiplier = GlowWidthMultiplier,
                GlowIntensityMultiplier = GlowIntensityMultiplier,
                LineJoin = LineJoin,
                LineType = LineType,
                lineAttributes = lineAttributes
            };
        }

        /// <summary>
        /// Pixel width of line
        /// </summary>
        public float LinePixelWidth
        {
            // Reads and writes lineAttributes.x directly, so setting LinePixelWidth changes the
            // vector that Clone copies.
            get { return lineAttributes.x; }
            set { lineAttributes.x = value; }
        }
    }

    #endregion Renderer
}

/*
 * Plain data holders for drawable primitives that share a colour, line width and layer id. Only
 * the collections are initialised, each empty, so color and layerID stay null until set.
 * ArcPrimitive adds angle lists to the circle lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
    public class Primitive
    {
        public float[] color;
        public float lineWidth;
        public string layerID;
    }

    public class LinePrimitive : Primitive
    {
        public List<Vector3> startPoints = new List<Vector3>();
        public List<Vector3> endPoints = new List<Vector3>();
    }

    public class Line2DAtHeightPrimitive : Primitive
    {
        /// <summary>
        /// Keys are float heights, so a lookup finds a line only with exactly the same float value.
        /// </summary>
        public Dictionary<float, List<Vector3>> heightToLineMap = new Dictionary<float, List<Vector3>>();
    }

    public class PolyLinePrimitive : Primitive
    {
        public List<List<Vector3>> lines = new List<List<Vector3>>();
    }

    public class CirclePrimitive : Primitive
    {
        public List<Vector3> centers = new List<Vector3>();
        public List<float> radii = new List<float>();
    }

    public class ArcPrimitive : CirclePrimitive
    {
        public List<float> startAngles = new List<float>();
        public List<float> endAngles = new List<float>();
    }
}

// Stand-in for the FastLineRenderer asset's inspector list types (DigitalRuby.FastLineRenderer); the renderer
// class is in Viewer/FastLineRenderer.cs and its property types in 002_IxvoVo/src/DigitalRuby.
using System;

namespace DigitalRuby.FastLineRenderer
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReorderableListAttribute : Attribute
    {
        public ReorderableListAttribute(string tooltip) { }
    }

    [Serializable]
    public class ReorderableList_Vector3 { }
}

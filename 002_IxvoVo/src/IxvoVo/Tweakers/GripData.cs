/*
 * Holds one grip's data in wire units and converts it for Unity. Positions and anchors are stored
 * in inches with their second and third components swapped relative to Unity; the getters scale
 * them to meters and swap them back, and the setters undo both steps. Colors are stored as 0–255
 * integers. Grip's constructor reads a GripData through these getters, and GripTweakerToolSet
 * calls getGripPainter to pick the painter for each grip it builds.
 */
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo.Tweakers;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;

using System.Collections.Generic;

using UnityEngine;
using net.zalvevex.wellania.namedpipe.messaging.command.forged;

namespace IxvoVo.Tweakers {
    [ForgedComplexType] 
    public class GripData {
        [ForgedComplexElement]
        private float[] pos;
        [ForgedComplexElement]
        private float[] anchorPos;
        [ForgedComplexElement]
        private float[] dir;
        [ForgedComplexElement]
        private int[] color;
        [ForgedComplexElement]
        private string id;
        [ForgedComplexElement]
        private string displayText;
        [ForgedComplexElement]
        private string attribute;
        [ForgedComplexElement]
        private float dimension;
        [ForgedComplexElement]
        private string[] dataKeys;
        [ForgedComplexElement]
        private string[] dataValues;
        [ForgedComplexElement]
        private float rotation;
        [ForgedComplexElement]
        private string[] gripPainterKeys;
        [ForgedComplexElement]
        private string[] gripPainterValues;
        [ForgedComplexElement]
        private bool useFixedDimensions;
        [ForgedComplexElement]
        private float[] fixedDimensions;

        private Dictionary<string, string> gripPainters;

        public GripData() { }

        /// <summary>
        /// Example: stored {10, 20, 30} returns (10, 30, 20), each times INCHES_TO_METERS, so the
        /// stored second component becomes Unity's z.
        /// </summary>
        public Vector3 getPos() { return new Vector3(pos[0] * ConversionUtilities.INCHES_TO_METERS, pos[2] * ConversionUtilities.INCHES_TO_METERS, pos[1] * ConversionUtilities.INCHES_TO_METERS); }
        /// <summary>
        /// setPos and setAnchorPos swap back and convert meters to inches, so a get after a set returns
        /// the same vector.
        /// </summary>
        public void setPos(Vector3 pos) { this.pos = new float[] { pos.x / ConversionUtilities.INCHES_TO_METERS, pos.z / ConversionUtilities.INCHES_TO_METERS, pos.y / ConversionUtilities.INCHES_TO_METERS }; }

        public Vector3 getAnchorPos() { return new Vector3(anchorPos[0] * ConversionUtilities.INCHES_TO_METERS, anchorPos[2] * ConversionUtilities.INCHES_TO_METERS, anchorPos[1] * ConversionUtilities.INCHES_TO_METERS); }
        public void setAnchorPos(Vector3 anchorPos) { this.anchorPos = new float[] { anchorPos.x / ConversionUtilities.INCHES_TO_METERS, anchorPos.z / ConversionUtilities.INCHES_TO_METERS, anchorPos.y / ConversionUtilities.INCHES_TO_METERS }; }


        /// <summary>
        /// Direction is only swapped, not scaled, since it carries no length.
        /// </summary>
        public Vector3 getDir() { return new Vector3(dir[0], dir[2], dir[1]); }
        public void setDir(Vector3 dir) { this.dir = new float[] { dir.x, dir.z, dir.y }; }

        /// <summary>
        /// The three-argument Color has alpha 1. setColor truncates rather than rounds, so 0.5
        /// becomes 127 and reads back as about 0.498, and any alpha is dropped.
        /// </summary>
        public Color getColor() { return new Color(color[0] / 255f, (float)color[1] / 255, color[2] / 255f); }
        public void setColor(Color color) { this.color = new int[] { (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255) }; }

        public string getId() { return id; }
        public void setId(string id) { this.id = id; }

        public string getDisplayText() { return displayText; }
        public void setDisplayText(string displayText) { this.displayText = displayText; }

        public string getAttribute() { return attribute; }
        public void setAttribute(string attribute) { this.attribute = attribute; }

        /// <summary>
        /// Returned unconverted; Grip multiplies it by INCHES_TO_METERS before rounding it.
        /// </summary>
        public float getDimension() { return dimension; }
        public void setDimension(float dimension) { this.dimension = dimension; }

        public float getRotation() { return rotation; }
        public void setRotation(float rotation) { this.rotation = rotation; }

        /// <summary>
        /// Builds the key-to-painter dictionary on the first call only, so later changes to the key
        /// or value arrays are not seen. Without an entry for CLIENT_TYPE_3D it returns
        /// NULL_PAINTER, which the factory maps to a painter that draws nothing.
        /// </summary>
        public string getGripPainter() {
            if (gripPainters == null) {
                initializeGripPaintersDictionary();
            }
            if (gripPainters.ContainsKey(Grip.CLIENT_TYPE_3D)) {
                return gripPainters[Grip.CLIENT_TYPE_3D];
            }
            return Grip.NULL_PAINTER;
        }

        /// <summary>
        /// Keys and values are paired by index, so the value array must be at least as long as the
        /// key array; a repeated key makes Dictionary.Add throw.
        /// </summary>
        private void initializeGripPaintersDictionary() {
            gripPainters = new Dictionary<string, string>();
            for (int i = 0; i < gripPainterKeys.Length; ++i) {
                gripPainters.Add(gripPainterKeys[i], gripPainterValues[i]);
            }
        }

        public bool UseFixedDimensions() {
            return useFixedDimensions;
        }

        /// <summary>
        /// Returns the stored array itself; Grip copies it into a new array while converting it to
        /// meters.
        /// </summary>
        public float[] getFixedDimensions() {
            return fixedDimensions;
        }

        public void setFixedDimensions(float[] fixedDimensions) {
            this.fixedDimensions = fixedDimensions;
        }
    }
}

/*
 * Decodes an "INIT_ENT_LINES" message into a list of drawable primitives and hands them, with the
 * entity id, to an InitializeEntityWithLinesTask. invoke reads each primitive's shared fields
 * under keys built by appending the primitive's index to a short prefix. It then switches on the
 * type code and calls the matching builder; circles and arcs share fillCirclePrimitive. Every
 * builder turns flat float arrays into Vector3 values, putting the message's second coordinate
 * into z and, for 3D data, the third coordinate plus an offset into y. Flat shapes are all lifted
 * to the same yOffset.
 */
using System.Collections.Generic;
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace UnigineApp.Messaging.Command.Invokeable {
    public class InitializeEntityWithLinesCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "INIT_ENT_LINES";

        /// <summary>
        /// Key prefixes get the primitive index appended, so primitive 3's colour is read from
        /// "COL3" and its radii from "RAD3".
        /// </summary>
        private const string PRIMITIVE_COUNT = "PRIMCT";
        private const string ID = "ID";
        private const string RADII = "RAD";
        private const string CENTERS = "CEN";
        private const string END_ANGLES = "E_ANG";
        private const string START_ANGLES = "S_ANG";
        private const string COLORS = "COL";
        private const string POINTS = "PS";
        private const string INDICES = "IND";
        private const string LINE_TYPE = "LT";

        private const string PRIMITIVE_TYPE = "PRIMTYPE";

        /// <summary>
        /// Values of the per-primitive "LT" field. createLinePrimitiveFromArgs compares only
        /// against INDEXED, so any other value, not just LIST, selects the flat-list layout.
        /// </summary>
        private const int INDEXED = 0;
        private const int LIST = 1;

        /// <summary>
        /// Values of the per-primitive "PRIMTYPE" field; a value outside 0 to 5 matches no case in
        /// invoke, and that primitive is left out.
        /// </summary>
        private const int LINE2D_TYPE = 0;
        private const int LINE3D_TYPE = 1;
        private const int CIRCLE_TYPE = 2;
        private const int ARC_TYPE = 3;
        private const int POLYLINE_TYPE = 4;
        private const int LINE2DATHEIGHT_TYPE = 5;

        // Polyline params
        private const string POLYLINE_COUNT = "PLY_CNT";
        /// <summary>
        /// Combined as prefix + primitive index + "_" + polyline index, so primitive 2's first
        /// polyline is "PLYLN2_0", and its count is read from "PLY_CNT2".
        /// </summary>
        private const string POLYLINE = "PLYLN";

        // Line2DAtHeight params
        private const string HEIGHT = "HT";
        /// <summary>
        /// Height entries use the same suffix as polylines, e.g. "HT1_0" and "PSATHT1_0" for entry
        /// 0 of primitive 1, with the entry count under "LNSHTCT1".
        /// </summary>
        private const string POINTS_AT_HEIGHT = "PSATHT";
        private const string LINES_AT_HEIGHT_COUNT = "LNSHTCT";

        // Other things
        private const string LINE_WIDTH = "LNW";
        private const string LAYER = "LYR";

        public InitializeEntityWithLinesCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            long id = args.getLong(ID);
            int primitiveCount = args.getInt(PRIMITIVE_COUNT);
            List<Primitive> primitives = new List<Primitive>();

            // All 2D primitives share the same yOffset.
            float yOffset = 0.1f * ConversionUtilities.INCHES_TO_METERS;
            

            // Colour, width, type and layer are read for every index before the type decides which
            // builder runs.
            for(int i = 0; i < primitiveCount; i++) {
                float[] color = args.getFloatArray(COLORS + i);
                float lineWidth = args.getFloat(LINE_WIDTH + i);
                int primType = args.getInt(PRIMITIVE_TYPE + i);
                string layerID = args.getString(LAYER + i);

                // The flat types get the shared yOffset. LINE3D passes 0 because its third
                // coordinate already supplies y.
                switch(primType)
                {
                    case LINE2D_TYPE:
                        LinePrimitive line2DPrimitive = createLinePrimitiveFromArgs(args, i, color, lineWidth, 2, yOffset, layerID);
                        primitives.Add(line2DPrimitive);
                        break;
                    case LINE3D_TYPE:
                        LinePrimitive line3DPrimitive = createLinePrimitiveFromArgs(args, i, color, lineWidth, 3, 0.0f, layerID);
                        primitives.Add(line3DPrimitive);
                        break;
                    case CIRCLE_TYPE:
                        CirclePrimitive circlePrimitive = createCirclePrimitiveFromArgs(args, i, color, lineWidth, 2, yOffset, layerID);
                        primitives.Add(circlePrimitive);
                        break;
                    case ARC_TYPE:
                        ArcPrimitive arcPrimitive = createArcPrimitiveFromArgs(args, i, color, lineWidth, 2, yOffset, layerID);
                        primitives.Add(arcPrimitive);
                        break;
                    case POLYLINE_TYPE:
                        PolyLinePrimitive polyLinePrimitive = createPolyLinePrimitiveFromArgs(args, i, color, lineWidth, yOffset, layerID);
                        primitives.Add(polyLinePrimitive);
                        break;
                    case LINE2DATHEIGHT_TYPE:
                        // There is never any extra yOffset applied here, other than that passed in the arguments.
                        Line2DAtHeightPrimitive line2DAtHeightPrimitive = createLine2DAtHeightPrimitiveFromArgs(args, i, color, lineWidth, 0.0f, layerID);
                        primitives.Add(line2DAtHeightPrimitive);
                        break;
                }
            }

            // Execute comes from the base class; the id and the finished list go to the task
            // together.
            Execute(new InitializeEntityWithLinesTask(id, primitives));
        }

        /// <summary>
        /// Reads the polyline count, then one float array per polyline, read as x,z pairs; each
        /// polyline becomes its own Vector3 list appended to lines.
        /// </summary>
        private PolyLinePrimitive createPolyLinePrimitiveFromArgs(MessageData args, int primIdx, float[] color, float lineWidth, float yOffset, string layerID)
        {

            PolyLinePrimitive primitiveToReturn = new PolyLinePrimitive();
            primitiveToReturn.color = color;
            primitiveToReturn.lineWidth = lineWidth;
            primitiveToReturn.layerID = layerID;

            int polylineCount = args.getInt(POLYLINE_COUNT + primIdx);

            for (int i = 0; i < polylineCount; i++)
            {
                float[] verticies = args.getFloatArray(POLYLINE + primIdx + "_" + i);
                List<Vector3> line = new List<Vector3>();
                fillVector3ListFromFloats2D(verticies, line, yOffset);
                primitiveToReturn.lines.Add(line);
            }

            return primitiveToReturn;
        }

        /// <summary>
        /// Appends one point per x,z pair as (x, yOffset, z); a trailing unpaired float is ignored,
        /// so 5 floats give 2 points.
        /// </summary>
        private static void fillVector3ListFromFloats2D(float[] floats, List<Vector3> line, float yOffset)
        {
            for (int i = 0; i + 1 < floats.Length; i += 2)
            {
                line.Add(new Vector3(floats[i], yOffset, floats[i + 1]));
            }
        }
        /// <summary>
        /// Appends one point per triple (a, b, c) as (a, c + yOffset, b), so the message's third
        /// coordinate becomes y; for example, [1, 2, 3] with yOffset 0.5 gives (1, 3.5, 2). One or
        /// two leftover floats are ignored.
        /// </summary>
        private static void fillVector3ListFromFloats3D(float[] floats, List<Vector3> line, float yOffset)
        {
            for (int i = 0; i + 2 < floats.Length; i += 3)
            {
                line.Add(new Vector3(floats[i], floats[i + 2] + yOffset, floats[i + 1]));
            }
        }

        /// <summary>
        /// True when the whole point at index fits in an array of length floats; the long cast
        /// keeps index * dimensions from overflowing int. With dimensions 2 and length 6, indices 0
        /// to 2 pass, 3 fails because 3*2+2 = 8 &gt; 6, and negatives always fail.
        /// </summary>
        private static bool isPointIndexInRange(int index, int dimensions, int length)
        {
            return index >= 0 && (long)index * dimensions + dimensions <= length;
        }

        /// <summary>
        /// Each height entry supplies a key for heightToLineMap and x,z pairs for its vertices. The
        /// height is stored only as the map key and is not written into the vertices' y, which
        /// stays at yOffset (0 when called from invoke).
        /// </summary>
        private Line2DAtHeightPrimitive createLine2DAtHeightPrimitiveFromArgs(MessageData args, int primIdx, float[] color, float lineWidth, float yOffset, string layerID)
        {

            Line2DAtHeightPrimitive primitiveToReturn = new Line2DAtHeightPrimitive();
            primitiveToReturn.color = color;
            primitiveToReturn.lineWidth = lineWidth;
            primitiveToReturn.layerID = layerID;

            int heightCount = args.getInt(LINES_AT_HEIGHT_COUNT + primIdx);

            for (int i = 0; i < heightCount; i++)
            {
                string suffix = primIdx + "_" + i;
                float height = args.getFloat(HEIGHT + suffix);
                float[] points = args.getFloatArray(POINTS_AT_HEIGHT+suffix);
                List<Vector3> verticies = new List<Vector3>();
                fillVector3ListFromFloats2D(points, verticies, yOffset);
                primitiveToReturn.heightToLineMap.Add(height, verticies);
            }

            return primitiveToReturn;
        }

        private CirclePrimitive createCirclePrimitiveFromArgs(MessageData args, int primIdx, float[] color, float lineWidth, int dimensions, float yOffset, string layerID)
        {

            CirclePrimitive circlePrimitiveToReturn = new CirclePrimitive();
            fillCirclePrimitive(args, primIdx, color, lineWidth, dimensions, circlePrimitiveToReturn, yOffset, layerID);
            return circlePrimitiveToReturn;
        }

        /// <summary>
        /// Also takes an ArcPrimitive, which derives from CirclePrimitive, so arcs reuse these
        /// center and radius reads.
        /// </summary>
        private static void fillCirclePrimitive(MessageData args, int primIdx, float[] color, float lineWidth, int dimensions, CirclePrimitive circlePrimitive, float yOffset, string layerID)
        {

            circlePrimitive.color = color;
            circlePrimitive.lineWidth = lineWidth;
            circlePrimitive.layerID = layerID;

            float[] centerPositions = args.getFloatArray(CENTERS + primIdx);
            float[] radii = args.getFloatArray(RADII + primIdx);

            // Capacity only preallocates: with 2 dimensions and 7 center floats it reserves 3,
            // which matches the 3 points the 2D reader yields.
            circlePrimitive.centers.Capacity = centerPositions.Length / dimensions;

            // dimensions selects (x, z) pairs or (x, z, y) triples in Vector3 axes; invoke passes
            // 2 for both circles and arcs.
            if(dimensions == 3)
            {
                fillVector3ListFromFloats3D(centerPositions, circlePrimitive.centers, yOffset);
            }
            else
            {
                fillVector3ListFromFloats2D(centerPositions, circlePrimitive.centers, yOffset);
            }

            // Radii are copied one for one in message order; their count comes from the radii
            // array alone, not from the number of centers.
            circlePrimitive.radii.Capacity = radii.Length;
            foreach (float f in radii)
            {
                circlePrimitive.radii.Add(f);
            }
        }

        private ArcPrimitive createArcPrimitiveFromArgs(MessageData args, int primIdx, float[] color, float lineWidth, int dimensions, float yOffset, string layerID)
        {

            ArcPrimitive arcPrimitiveToReturn = new ArcPrimitive();
            fillCirclePrimitive(args, primIdx, color, lineWidth, dimensions, arcPrimitiveToReturn, yOffset, layerID);

            float[] startAngles = args.getFloatArray(START_ANGLES + primIdx);
            float[] endAngles = args.getFloatArray(END_ANGLES + primIdx);

            arcPrimitiveToReturn.startAngles.Capacity = startAngles.Length;
            foreach (float f in startAngles)
            {
                arcPrimitiveToReturn.startAngles.Add(f);
            }

            arcPrimitiveToReturn.endAngles.Capacity = endAngles.Length;
            foreach (float f in endAngles)
            {
                arcPrimitiveToReturn.endAngles.Add(f);
            }
            return arcPrimitiveToReturn;

        }

        /// <summary>
        /// The "LT" field chooses whether "PS" is read through index pairs from "IND" or as
        /// consecutive start and end points. startPoints and endPoints are appended in step, so
        /// entry k of each forms segment k.
        /// </summary>
        private static LinePrimitive createLinePrimitiveFromArgs(MessageData args, int primIdx, float[] color, float lineWidth, int dimensions, float yOffset, string layerID)
        {
            LinePrimitive linePrimitiveToReturn = new LinePrimitive();
            linePrimitiveToReturn.color = color;
            linePrimitiveToReturn.lineWidth = lineWidth;
            linePrimitiveToReturn.layerID = layerID;

            float[] points = args.getFloatArray(POINTS + primIdx);
            int lineType = args.getInt(LINE_TYPE + primIdx);

            // It's indexed-- index into the points array and extract the proper verts (either 2D or 3D)
            if (lineType == INDEXED)
            {
                // Indices come in start/end pairs, each naming a point whose floats begin at index
                // * dimensions; a trailing unpaired index is ignored.
                int[] indices = args.getIntArray(INDICES + primIdx);
                linePrimitiveToReturn.startPoints.Capacity = indices.Length / 2;
                linePrimitiveToReturn.endPoints.Capacity = indices.Length / 2;
                if (dimensions == 3)
                {
                    for (int i = 0; i + 1 < indices.Length; i += 2)
                    {
                        // A pair with either index out of range is dropped whole, which keeps both
                        // lists the same length. With 2D points [0,0, 1,1, 2,0] and indices [0,2,
                        // 1,5], the first pair gives (0,y,0) to (2,y,0), and the second is skipped
                        // because 5*2+2 = 12 > 6.
                        if (!isPointIndexInRange(indices[i], dimensions, points.Length) || !isPointIndexInRange(indices[i + 1], dimensions, points.Length))
                        {
                            continue;
                        }
                        // The range check guarantees that pos + dimensions - 1 falls inside
                        // points, so these reads stay in bounds.
                        int pos = indices[i] * dimensions;
                        linePrimitiveToReturn.startPoints.Add(new Vector3(points[pos], points[pos + 2] + yOffset, points[pos + 1]));
                        pos = indices[i + 1] * dimensions;
                        linePrimitiveToReturn.endPoints.Add(new Vector3(points[pos], points[pos + 2] + yOffset, points[pos + 1]));
                    }
                }
                else
                {
                    for (int i = 0; i + 1 < indices.Length; i += 2)
                    {
                        if (!isPointIndexInRange(indices[i], dimensions, points.Length) || !isPointIndexInRange(indices[i + 1], dimensions, points.Length))
                        {
                            continue;
                        }
                        int pos = indices[i] * dimensions;
                        linePrimitiveToReturn.startPoints.Add(new Vector3(points[pos], yOffset, points[pos + 1]));
                        pos = indices[i + 1] * dimensions;
                        linePrimitiveToReturn.endPoints.Add(new Vector3(points[pos], yOffset, points[pos + 1]));
                    }
                }
            }
            // Its an array-- the points can just be sucked in as is.
            else
            {
                // Each segment takes dimensions * 2 consecutive floats, so 2D reads [x1, z1, x2,
                // z2] and 3D reads six; leftover floats short of a full segment are ignored.
                linePrimitiveToReturn.startPoints.Capacity = points.Length / (dimensions * 2);
                linePrimitiveToReturn.endPoints.Capacity = points.Length / (dimensions * 2);
                if (dimensions == 3)
                {
                    for (int i = 0; i + 5 < points.Length; i += 6)
                    {
                        linePrimitiveToReturn.startPoints.Add(new Vector3(points[i], points[i+2] + yOffset, points[i+1]));
                        linePrimitiveToReturn.endPoints.Add(new Vector3(points[i+3], points[i+5] + yOffset, points[i+4]));
                    }
                }
                else
                {
                    for (int i = 0; i + 3 < points.Length; i += 4)
                    {
                        linePrimitiveToReturn.startPoints.Add(new Vector3(points[i], yOffset, points[i + 1]));
                        linePrimitiveToReturn.endPoints.Add(new Vector3(points[i + 2], yOffset, points[i + 3]));
                    }
                }
            }

            return linePrimitiveToReturn;
        }
    }
}

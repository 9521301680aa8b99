/*
 * Runs an in-world tape-measure tool. While it is engaged, each hand ray that hits geometry is
 * snapped to a nearby mesh vertex, a mesh edge or the hit plane, and a live preview dimension is
 * drawn from the first pick to the current pointer. A two-state machine moves from the first pick
 * to the second on clicks. The second click copies the preview's disc ticks, label and visible
 * line markers into a committed Dimension kept in a list, then resets the shared preview object
 * for reuse. The snap kind of each pick, plus the stored edge endpoints and hit planes, decides
 * where the measured segment's ends really sit, so mixed picks yield perpendicular distances
 * rather than the raw click gap. Engaging or disengaging through setEngaged wipes every committed
 * dimension and destroys the preview's objects, which initializeUIObjects lazily recreates on the
 * next hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace IxvoVo
{

    public class MeasuringToolManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so when several managers exist the last one to wake is the one other
        /// code reaches.
        /// </summary>
        public static MeasuringToolManager Instance = null;

        public void toggleEnabled()
        {
            // Goes through setEngaged, so turning the tool on and turning it off both wipe all
            // measurements and the preview.
            setEngaged(!engaged);
        }
        
        public bool isEngaged()
        {
            return engaged;
        }

        public void setEngaged(bool value)
        {
            // Both branches below also reset the pick state, so after any call the next click is
            // always treated as a first pick.
            engaged = value;

            // Refreshed on every engage and every disengage, not only when the tool starts.
            measuringToolStartTime = Time.time;
            // Committed dimensions are destroyed outright rather than hidden, so nothing measured
            // survives a toggle.
            foreach (Dimension d in listOfDimensions)
            {
                d.destroy();
            }
            listOfDimensions.Clear();
            firstSnapType = SnapType.Plane;
            secondSnapType = SnapType.Plane;
            // destroy nulls the preview's object references, which is what makes
            // initializeUIObjects build fresh markers on the next ray hit; without it the old
            // pooled objects would be reused.
            tempDim.destroy();

            if (!engaged)
            {
                state = MeasuringState.PrePickFirst;
                // Hands input back to normal interaction, then asks whichever tools menus exist to
                // retract.
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.NormalMode;
                if (MobileUIRootActions.Instance != null)
                {
                    MobileUIRootActions.Instance.ToolsMenuUI.retractMenuAfterToolUse();
                }
                // The desktop menu is retracted only when all three conditions hold: no direct
                // connection setting, a live desktop UI instance and a SteamVR client type.
                if (Settings.connectDirectlyToICE == false && ZENBEVIO.UI.DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
                {
                    ZENBEVIO.UI.DesktopUI.Instance.ToolsMenuUI.retractMenuAfterToolUse();
                }
            }
            else
            {
                state = MeasuringState.PrePickFirst;
                // Routes hand input into the measuring mode, which is where handleMeasuringTool is
                // expected to be driven from.
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.MeasuringTool;

            }

        }

        /// <summary>
        /// Empty body with the same parameter shape as toggleMeasureToolAction, so it can be passed
        /// as a do-nothing callback to clickMeasureToolButton.
        /// </summary>
        internal void defaultMeasureToolAction(params object[] parameters)
        {

        }

        /// <summary>
        /// Toggles the tool and runs the matching callback. The confirmation dialog only appears
        /// when the tool is on and at least one dimension is committed, since only then would
        /// toggling discard work. If the tool is off, or on with nothing committed, it toggles
        /// immediately and calls doToggleMeasureTool; declining the dialog calls
        /// doNotToggleMeasureTool and leaves everything as it was.
        /// </summary>
        internal void clickMeasureToolButton(toggleMeasureToolAction doToggleMeasureTool, toggleMeasureToolAction doNotToggleMeasureTool, params object[] parameters)
        {
            // Reads the state through the static Instance rather than this object, so the check
            // follows whichever manager woke last.
            if (Instance.isEngaged() &&
                    listOfDimensions.Count > 0)
            {
                ApplicationUIState.showYesNoDialog("Stop Measuring?", "You will lose all measurements if you exit this tool.  Are you sure?",
                    () =>
                    {
                        toggleEnabled();
                        doToggleMeasureTool(parameters);
                    }, () =>
                    {
                        doNotToggleMeasureTool(parameters);
                    });
            }
            else
            {
                toggleEnabled();
                doToggleMeasureTool(parameters);
            }
        }

        /// <summary>
        /// Publishes this component as the shared instance before any Start runs.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Per-call driver for the tool. Cancel is checked first; then the ray is cast, the hit is
        /// snapped (vertex first, then edge, else plane), the snap kind is recorded for the current
        /// pick, and previews are drawn. In the second-pick state the two snap kinds are combined
        /// to place the dimension ends. A click then advances or commits. If the ray hits nothing,
        /// everything after the cast is skipped, including click handling, so a click into empty
        /// space does nothing.
        /// </summary>
        internal void handleMeasuringTool(bool hasRay, Ray handRay, bool userClicked, MeasuringToolManipulator manipulator)
        {
            // Cancel takes priority and ends the call early, so no ray is cast and no click is
            // processed in the same call.
            if (manipulator.isCancelClicked())
            {
                switch (state)
                {
                    case MeasuringState.PrePickFirst:
                        break;
                    case MeasuringState.PrePickSecond:
                        // Backs out of a half-finished measurement: the preview is hidden and
                        // restored to its unlocked look, then the first marker is re-shown so the
                        // user sees the pointer again. In the first-pick state there is nothing to
                        // undo.
                        state = MeasuringState.PrePickFirst;
                        tempDim.reset();
                        tempDim.firstClickMarker.SetActive(true);
                        manipulator.triggerHapticFeedback();
                        break;
                }

                return;
            }

            // Edge-preview markers are only redrawn when a snap happens, so they are hidden up
            // front; otherwise a preview from an earlier hit would linger.
            tempDim.resetPreviewEdgeMarkers();

            RaycastHit raycastHit;
            GameObject go = UserInteractionManager.findIntersectingGameObject(handRay, out raycastHit, 20, 0.03f);

            if (go != null)
            {
                manipulator.setIntersectionHit(raycastHit);
                // Creates any preview objects that are missing, which must happen before they are
                // positioned below.
                initializeUIObjects();
                // c starts as the raw hit point and is overwritten by a vertex or edge snap; it
                // becomes the current click marker's position.
                Vector3 c = raycastHit.point;
                
                bool hitNearestEdgeOfTriangle = false;
                bool snapped = false;

                if (snappingToPoint)
                {
                    MeshFilter filter = go.GetComponent<MeshFilter>();
                    if (filter != null)
                    {
                        float minDistSqrd = float.PositiveInfinity;
                        Vector3 closestPoint = Vector3.zero;

                        //search through the vertices of the triangle hit and find the nearest vertex to snap to, if any
                        int triIndex = raycastHit.triangleIndex;
                        // Unity stores three vertex indices per triangle, so triangle k's corners
                        // sit at slots 3k, 3k+1 and 3k+2.
                        int[] tris = filter.sharedMesh.triangles;
                        if (triIndex >= 0 && triIndex < tris.Length)
                        {
                            int[] triVertIndexes = new int[3];
                            triVertIndexes[0] = tris[triIndex * 3 + 0];
                            triVertIndexes[1] = tris[triIndex * 3 + 1];
                            triVertIndexes[2] = tris[triIndex * 3 + 2];

                            Vector3[] vertices = filter.sharedMesh.vertices;
                            for (int j = 0; j < 3; j++)
                            {
                                int vertIndex = triVertIndexes[j];
                                Vector3 v = vertices[vertIndex];

                                // Mesh vertices are in the object's local space while the hit
                                // point is in world space, so each corner is converted before
                                // distances are compared.
                                v = go.transform.TransformPoint(v);
                                float dist = Vector3.Distance(raycastHit.point, v);
                                // Keeps the nearest corner that is also closer than 0.1 m. Despite
                                // its name, minDistSqrd holds a plain distance, and the comparison
                                // matches that.
                                if (dist < minDistSqrd && dist < SNAP_DISTANCE_THRESHOLD)
                                {
                                    minDistSqrd = dist;
                                    closestPoint.Set(v.x, v.y, v.z);
                                }
                            }

                            // A vertex snap happened only if some corner passed the threshold;
                            // otherwise minDistSqrd is still infinite and the raw hit point stays.
                            if (!float.IsInfinity(minDistSqrd) && minDistSqrd < SNAP_DISTANCE_THRESHOLD)
                            {
                                c = closestPoint;
                                snapped = true;
                                
                                Vector3 guideReference;
                                //try to pick a nonparallel guide reference
                                if (Mathf.Abs(Mathf.Abs(Vector3.Dot(raycastHit.normal, Vector3.up)) - 1.0f) < 0.01f)
                                {
                                    guideReference = Vector3.forward;
                                }
                                else
                                {
                                    guideReference = Vector3.up;
                                }

                                Vector3 a;
                                Vector3 b;
                                // Builds two perpendicular unit axes lying in the hit surface,
                                // used to draw the point-snap cross. For example, normal (0,0,1)
                                // with reference up gives a = (-1,0,0), and a cross normal gives b
                                // = (0,1,0).
                                Vector3 temp = Vector3.Cross(raycastHit.normal, guideReference);
                                a = temp.normalized;
                                temp = Vector3.Cross(a, raycastHit.normal);
                                b = temp.normalized;

                                pointVec1 = a;
                                pointVec2 = b;
                            }
                        }
                    }
                }

                // These two objects are hidden on every hit.
                lineNormalA.SetActive(false);
                lineNormalB.SetActive(false);

                // Edge snapping is tried only when no vertex snap happened, so a vertex always
                // wins over an edge. It also needs a MeasureableComponent for the neighbour and
                // face-normal lookups.
                if (!snapped && snappingToLine)
                {
                    MeshFilter filter = go.GetComponent<MeshFilter>();
                    if (filter != null)
                    {
                        MeasureableComponent mc = go.GetComponent<MeasureableComponent>();

                        if (mc != null)
                        {
                            float minDistSqrd = float.PositiveInfinity;
                            Vector3 closestPoint = Vector3.zero;

                            //search through the edges of the triangle hit and find the nearest edge to snap to, if any
                            int[] tris = filter.sharedMesh.triangles;
                            int triIndex = raycastHit.triangleIndex;
                            if (triIndex >= 0 && triIndex < tris.Length)
                            {
                                int[] triVertIndexes = new int[3];
                                triVertIndexes[0] = tris[triIndex * 3];
                                triVertIndexes[1] = tris[triIndex * 3 + 1];
                                triVertIndexes[2] = tris[triIndex * 3 + 2];

                                Vector3[] vertices = filter.sharedMesh.vertices;
                                for (int j = 0; j < 3; j++)
                                {
                                    int triIndex1 = triVertIndexes[j];
                                    // Edge j runs from corner j to corner (j+1) mod 3, so j = 2
                                    // closes the triangle back to corner 0.
                                    int triIndex2 = triVertIndexes[(j + 1) % 3];

                                    Vector3 cp = Vector3.zero;
                                    Vector3 v1 = vertices[triIndex1];
                                    Vector3 v2 = vertices[triIndex2];
                                    
                                    v1 = go.transform.TransformPoint(v1);
                                    v2 = go.transform.TransformPoint(v2);
                                    // cp receives the point on the edge that becomes the snap
                                    // position; the returned distance is compared against the 0.1
                                    // m threshold like the vertex case.
                                    float dist = MathUtilities.calculateDistanceFromPointToLine(raycastHit.point, v1, v2, ref cp);
                                    if (dist < minDistSqrd && dist < SNAP_DISTANCE_THRESHOLD)
                                    {
                                        bool dismissdHit = false;
                                        // The edge is identified by its slot in the triangle index
                                        // array, 3 times the triangle plus j, and the neighbour
                                        // comes back in the same encoding, so dividing by 3
                                        // recovers its triangle. A result of -1 means no
                                        // neighbour, and such an edge is never dismissed.
                                        int neighborEdge = mc.GetNeighborEdge(triIndex * 3 + j);
                                        if (neighborEdge != -1)
                                        {
                                            int neighborTri = neighborEdge / 3;

                                            Vector3 normal1 = mc.getFaceNormal(triIndex);
                                            Vector3 normal2 = mc.getFaceNormal(neighborTri);
                                            // A dot product within 0.01 of 1 means both faces
                                            // point the same way, as with the shared diagonal of a
                                            // flat quad split into two triangles.
                                            if (System.Math.Abs(Vector3.Dot(normal1, normal2) - 1.0f) < 0.01f)
                                            {
                                                //don't allow "hit" on lines that are just between coplanar faces
                                                dismissdHit = true;
                                            }
                                        }

                                        if (!dismissdHit)
                                        {
                                            // Edge endpoints are written only when a candidate
                                            // beats the previous best, so after the loop the
                                            // result fields hold the nearest accepted edge.
                                            minDistSqrd = dist;
                                            closestPoint.Set(cp.x, cp.y, cp.z);

                                            //preview line marker
                                            switch (state)
                                            {
                                                case MeasuringState.PrePickFirst:
                                                    resultLine1A = v1;
                                                    resultLine1B = v2;
                                                    break;
                                                case MeasuringState.PrePickSecond:
                                                    resultLine2A = v1;
                                                    resultLine2B = v2;
                                                    break;
                                            }
                                        }
                                    }
                                }

                                if (!float.IsInfinity(minDistSqrd) && minDistSqrd < SNAP_DISTANCE_THRESHOLD)
                                {
                                    //here "c" is repurposed to be the new hit.point that the user is about to do some action on
                                    c = closestPoint;
                                    // Marks the snap as an edge snap so the snap-kind logic below
                                    // can tell it apart from a vertex snap.
                                    hitNearestEdgeOfTriangle = true;
                                    snapped = true;
                                }
                            }
                        }
                    }
                }

                // The hit surface's plane is stored only for unsnapped picks, and only for the
                // pick being previewed, so the first pick's plane stays fixed after the first
                // click.
                if (!snapped)
                {
                    switch (state)
                    {
                        case MeasuringState.PrePickFirst:
                            hitPlaneFirst = new Plane(raycastHit.normal, raycastHit.point);
                            break;
                        case MeasuringState.PrePickSecond:
                            hitPlaneSecond = new Plane(raycastHit.normal, raycastHit.point);
                            break;
                    }
                }
                
                // Helper lines are hidden every hit and re-shown only by the second-pick branches
                // that need them.
                tempDim.lineHelperFirst.SetActive(false);
                tempDim.lineHelperSecond.SetActive(false);

                switch (state)
                {
                    case MeasuringState.PrePickFirst:
                        // During the first pick, everything from a previous preview except the
                        // pointer marker is hidden.
                        tempDim.firstClickMarker.transform.position = c;
                        tempDim.firstClickMarker.SetActive(true);
                        tempDim.firstTickMarker.SetActive(false);
                        tempDim.secondTickMarker.SetActive(false);
                        tempDim.label.SetActive(false);
                        break;
                    case MeasuringState.PrePickSecond:
                        // During the second pick, only the second marker follows the pointer; the
                        // first stays where it was locked.
                        tempDim.secondClickMarker.transform.position = c;
                        tempDim.secondClickMarker.SetActive(true);
                        break;
                }

                //update snap types
                
                SnapType currSnapType = SnapType.Plane;

                // A snap without the edge flag came from the vertex search, an edge snap gives
                // Line, and no snap gives Plane.
                if (snapped && !hitNearestEdgeOfTriangle)
                {
                    currSnapType = SnapType.Point;
                }
                else if (snapped & hitNearestEdgeOfTriangle)
                {
                    currSnapType = SnapType.Line;
                }
                else
                {
                    currSnapType = SnapType.Plane;
                }

                // The kind is stored per pick. firstSnapType stops changing once the state moves
                // on, so the second-pick logic combines a frozen first kind with the live second
                // kind.
                if (state == MeasuringState.PrePickFirst)
                {
                    firstSnapType = currSnapType;
                }
                else
                {
                    secondSnapType = currSnapType;
                }

                if (currSnapType == SnapType.Line || currSnapType == SnapType.Point)
                {
                    // Line snaps get a yellow dash run of length 3.0 centred on the marker along
                    // the edge. Point snaps use length 0.7 for two red and yellow crosses along
                    // the surface axes. Both runs pass doLastLineMarker false, which doubles the
                    // spacing and marker size.
                    float arrowDistanceCM = 3.0f;
                    Vector3 sourcePos;
                    if (state == MeasuringState.PrePickFirst)
                    {
                        sourcePos = tempDim.firstClickMarker.transform.position;
                    }
                    else
                    {
                        sourcePos = tempDim.secondClickMarker.transform.position;
                    }

                    if (currSnapType == SnapType.Line)
                    {
                        //preview for snap with line
                        Vector3 lineVec;
                        if (state == MeasuringState.PrePickFirst)
                        {
                            // Reads the edge of the pick being previewed, matching the fields
                            // written during the edge search.
                            lineVec = resultLine1B - resultLine1A;
                        }
                        else
                        {
                            lineVec = resultLine2B - resultLine2A;
                        }
                        lineVec.Normalize();

                        Vector3 arrow1Origin = sourcePos - lineVec * arrowDistanceCM / 2;
                        createAndFillTicks(arrow1Origin, lineVec, arrowDistanceCM, tempDim.edgeMarkerA, ColorType.Yellow, false);
                    }
                    else
                    {
                        //preview for snap with point
                        arrowDistanceCM = 0.7f;
                        Vector3 arrow1Origin = sourcePos - pointVec1 * arrowDistanceCM / 2;
                        createAndFillTicks(arrow1Origin, pointVec1, arrowDistanceCM, tempDim.edgeMarkerA, ColorType.RedYellow, false);
                        Vector3 arrow2Origin = sourcePos - pointVec2 * arrowDistanceCM / 2;
                        createAndFillTicks(arrow2Origin, pointVec2, arrowDistanceCM, tempDim.edgeMarkerB, ColorType.RedYellow, false);
                    }
                }

                switch (state)
                {
                    case MeasuringState.PrePickFirst:
                        // Prompts are shown only until the first dimension is committed.
                        if (listOfDimensions.Count < 1)
                        {
                            string displayPrompt;
                            if (ClientChooser.isWindowedARClient())
                            {
                                displayPrompt = "Tap the screen to set your start point";
                            }
                            else
                            {
                                displayPrompt = "Click to set your start point";
                            }
                            ApplicationUIState.displayInfo(displayPrompt, 0, true);
                        }

                        break;
                    case MeasuringState.PrePickSecond:
                        if (listOfDimensions.Count < 1)
                        {
                            string displayPrompt;
                            if (ClientChooser.isWindowedARClient())
                            {
                                displayPrompt = "Tap the screen again to set your end point";
                            }
                            else
                            {
                                displayPrompt = "Click again to set your end point";
                            }
                            ApplicationUIState.displayInfo(displayPrompt, 0, true);
                        }
                        //second pick logic

                        SnapType firstNewSnapType = firstSnapType;
                        SnapType secondNewSnapType = secondSnapType;

                        // These checks upgrade mixed picks to point-to-point when the geometry
                        // already coincides within 2 mm (0.002, with world units in meters as
                        // stated on the snap threshold). For example, a vertex lying on the edge
                        // picked second measures straight between the click points instead of
                        // being projected onto the edge.
                        if (firstNewSnapType == SnapType.Point && secondNewSnapType == SnapType.Line)
                        {
                            Vector3 closestPoint = Vector3.zero;
                            if (MathUtilities.calculateDistanceFromPointToLine(tempDim.firstClickMarker.transform.position, resultLine2A, resultLine2B, ref closestPoint) < 0.002f)
                            {
                                secondNewSnapType = SnapType.Point;
                            }
                        }
                        else if (firstNewSnapType == SnapType.Point && secondNewSnapType == SnapType.Plane)
                        {
                            // The first vertex lies on the second pick's plane, so a perpendicular
                            // foot would just be the vertex itself.
                            if (Mathf.Abs(hitPlaneSecond.GetDistanceToPoint(tempDim.firstClickMarker.transform.position)) < 0.002f)
                            {
                                secondNewSnapType = SnapType.Point;
                            }
                        }
                        else if (firstNewSnapType == SnapType.Line && secondNewSnapType == SnapType.Point)
                        {
                            Vector3 closestPoint = Vector3.zero;
                            // Here the second vertex is checked against the first edge, the mirror
                            // of the Point and Line case.
                            if (MathUtilities.calculateDistanceFromPointToLine(tempDim.secondClickMarker.transform.position, resultLine1A, resultLine1B, ref closestPoint) < 0.002f)
                            {
                                firstNewSnapType = SnapType.Point;
                            }
                        }
                        else if (firstNewSnapType == SnapType.Line && secondNewSnapType == SnapType.Line)
                        {
                            Vector3 closestPoint = Vector3.zero;
                            // Only the second click point is tested against the first edge; if it
                            // lies on that edge, both ends are measured directly.
                            if (MathUtilities.calculateDistanceFromPointToLine(tempDim.secondClickMarker.transform.position, resultLine1A, resultLine1B, ref closestPoint) < 0.002f)
                            {
                                firstNewSnapType = SnapType.Point;
                                secondNewSnapType = SnapType.Point;
                            }
                        }
                        else if (firstNewSnapType == SnapType.Line && secondNewSnapType == SnapType.Plane)
                        {
                            // Both endpoints of the first edge must lie within 2 mm of the second
                            // plane, meaning the whole edge is in that plane.
                            if (Mathf.Abs(hitPlaneSecond.GetDistanceToPoint(resultLine1A)) < 0.002f &&
                                Mathf.Abs(hitPlaneSecond.GetDistanceToPoint(resultLine1B)) < 0.002f)
                            {
                                firstNewSnapType = SnapType.Point;
                                secondNewSnapType = SnapType.Point;
                            }
                        }
                        else if (firstNewSnapType == SnapType.Plane && secondNewSnapType == SnapType.Line)
                        {
                            if (Mathf.Abs(hitPlaneFirst.GetDistanceToPoint(resultLine2A)) < 0.002f &&
                            Mathf.Abs(hitPlaneFirst.GetDistanceToPoint(resultLine2B)) < 0.002f)
                            {
                                firstNewSnapType = SnapType.Point;
                                secondNewSnapType = SnapType.Point;
                            }
                        }

                        // Each combination of snap kinds picks the two dimension ends. The boolean
                        // passed on marks which click gets a helper line from its marker to its
                        // adjusted end: true for the second, false for the first.
                        if (firstNewSnapType == SnapType.Point && secondNewSnapType == SnapType.Point)
                        {
                            setupDimensionObjectsBetweenClickPoints();
                        }
                        else if (firstNewSnapType == SnapType.Point && secondNewSnapType == SnapType.Line)
                        {
                            // Slides the second end along the second edge until the segment from
                            // the first point is perpendicular to that edge.
                            Vector3 closestPoint = projectToSecondLineToAdjustSecondPoint();
                            setupDimensionObjects(tempDim.firstClickMarker.transform.position, closestPoint, true);
                        }
                        else if (firstNewSnapType == SnapType.Point && secondNewSnapType == SnapType.Plane)
                        {
                            // The second end becomes the foot of the perpendicular dropped from
                            // the first point onto the second pick's plane.
                            Vector3 closestPoint = hitPlaneSecond.ClosestPointOnPlane(tempDim.firstClickMarker.transform.position);
                            setupDimensionObjects(tempDim.firstClickMarker.transform.position, closestPoint, true);
                        }
                        else if (firstNewSnapType == SnapType.Line && secondNewSnapType == SnapType.Point)
                        {
                            // Mirror case: the first end slides along the first edge, and the
                            // helper is drawn at the first click.
                            Vector3 closestPoint = projectToFirstLineToAdjustFirstPoint();
                            setupDimensionObjects(closestPoint, tempDim.secondClickMarker.transform.position, false);
                        }
                        else if (firstNewSnapType == SnapType.Line && secondNewSnapType == SnapType.Line)
                        {
                            Vector3 vecA = resultLine1B - resultLine1A;
                            Vector3 vecB = resultLine2B - resultLine2A;
                            vecA.Normalize();
                            vecB.Normalize();
                            // Directions whose absolute dot product is within 0.001 of 1 are
                            // treated as parallel. Closest points between parallel lines are not
                            // unique, so the first end is projected along the first edge instead.
                            if (Mathf.Abs(System.Math.Abs(Vector3.Dot(vecA, vecB)) - 1.0f) < 0.001f)
                            {
                                Vector3 closestPoint = projectToFirstLineToAdjustFirstPoint();
                                setupDimensionObjects(closestPoint, tempDim.secondClickMarker.transform.position, false);
                            }
                            else
                            {
                                Vector3 closestLinePoint1 = Vector3.zero;
                                Vector3 closestLinePoint2 = Vector3.zero;

                                // Fills the closest points on the two edges' lines and returns the
                                // gap between them.
                                float d = MathUtilities.calculateDistanceAndPointsBetweenLines(resultLine1A, resultLine1B, resultLine2A, resultLine2B, ref closestLinePoint1, ref closestLinePoint2);

                                // A gap under 0.001 means the edges meet, so the measured distance
                                // falls back to projecting the first click along the first edge.
                                if (System.Math.Abs(d) < 0.001f)
                                {
                                    Vector3 closestPoint = projectToFirstLineToAdjustFirstPoint();
                                    setupDimensionObjects(closestPoint, tempDim.secondClickMarker.transform.position, false);
                                }
                                else
                                {
                                    // setupDimensionObjects draws the helper at the first click;
                                    // the extra showLineHelper call adds the second one, so skew
                                    // edges show helpers from both clicks to their closest points.
                                    setupDimensionObjects(closestLinePoint1, closestLinePoint2, false);
                                    showLineHelper(closestLinePoint1, closestLinePoint2, true);
                                }
                            }
                        }
                        else if (firstNewSnapType == SnapType.Line && secondNewSnapType == SnapType.Plane)
                        {
                            // The first marker already sits on the first edge, so only the
                            // perpendicular onto the second plane is needed.
                            Vector3 closestPoint = hitPlaneSecond.ClosestPointOnPlane(tempDim.firstClickMarker.transform.position);
                            setupDimensionObjects(tempDim.firstClickMarker.transform.position, closestPoint, true);
                        }
                        else if (firstNewSnapType == SnapType.Plane && secondNewSnapType == SnapType.Point)
                        {
                            // Drops a perpendicular from the second point onto the first pick's
                            // plane and puts the helper at the first click.
                            Vector3 closestPoint = hitPlaneFirst.ClosestPointOnPlane(tempDim.secondClickMarker.transform.position);
                            setupDimensionObjects(closestPoint, tempDim.secondClickMarker.transform.position, false);
                        }
                        else if (firstNewSnapType == SnapType.Plane && secondNewSnapType == SnapType.Line)
                        {
                            Vector3 closestPoint = hitPlaneFirst.ClosestPointOnPlane(tempDim.secondClickMarker.transform.position);
                            setupDimensionObjects(closestPoint, tempDim.secondClickMarker.transform.position, false);
                        }
                        else if (firstNewSnapType == SnapType.Plane && secondNewSnapType == SnapType.Plane)
                        {
                            // Normals within 0.001 of parallel, in either direction, mean parallel
                            // planes.
                            if (Mathf.Abs(Mathf.Abs(Vector3.Dot(hitPlaneFirst.normal, hitPlaneSecond.normal)) - 1.0f) < 0.001f)
                            {
                                // Equal plane distances are treated as the same plane, where the
                                // click gap is measured directly. Otherwise the perpendicular gap
                                // between the parallel planes is shown. Non-parallel planes also
                                // fall back to the click gap.
                                if (Mathf.Abs(hitPlaneFirst.distance - hitPlaneSecond.distance) < 0.001f)
                                {
                                    setupDimensionObjectsBetweenClickPoints();
                                }
                                else
                                {
                                    Vector3 closestPoint = hitPlaneFirst.ClosestPointOnPlane(tempDim.secondClickMarker.transform.position);
                                    setupDimensionObjects(closestPoint, tempDim.secondClickMarker.transform.position, false);
                                }
                            }
                            else
                            {
                                setupDimensionObjectsBetweenClickPoints();
                            }
                        }
                        break;
                }

                if (userClicked)
                {
                    switch (state)
                    {
                        case MeasuringState.PrePickFirst:
                            state = MeasuringState.PrePickSecond;
                            // Locks the first pick visually: a darker colour, no emission and half
                            // the active scale. The position already written this call is kept.
                            tempDim.firstClickMarker.GetComponent<MeshRenderer>().material.SetColor("_Color", lockedColor);
                            tempDim.firstClickMarker.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", new Color(0, 0, 0, 0));
                            tempDim.firstClickMarker.transform.localScale = lockedScale;
                            manipulator.triggerHapticFeedback();
                            break;
                        case MeasuringState.PrePickSecond:
                            // Commits the preview. Only the disc ticks, label and line markers are
                            // cloned; the click spheres, cone and helper lines stay with the
                            // reused preview.
                            Dimension clone = new Dimension();
                            clone.firstTickMarker = Instantiate(tempDim.firstTickMarker);
                            clone.secondTickMarker = Instantiate(tempDim.secondTickMarker);
                            clone.label = Instantiate(tempDim.label);

                            // createAndFillTicks hides the unused tail of the pool, so stopping at
                            // the first inactive marker copies exactly the visible run.
                            for (int i = 0; i < tempDim.dimensionLineMarker.Count; i++)
                            {
                                if (!tempDim.dimensionLineMarker[i].activeSelf)
                                    break;

                                clone.dimensionLineMarker.Add(Instantiate(tempDim.dimensionLineMarker[i]));
                            }

                            listOfDimensions.Add(clone);
                            manipulator.triggerHapticFeedback();
                            // reset hides and restyles the preview's pooled objects instead of
                            // destroying them, so the next measurement reuses them.
                            tempDim.reset();
                            state = MeasuringState.PrePickFirst;
                            break;
                    }
                }
            }

        }
        //this function returns a value that causes the new click to also be on the second line
        private Vector3 projectToSecondLineToAdjustSecondPoint()
        {
            // Passing false moves the second point onto the second edge.
            return projectToLineToAdjustPoint(false);
        }

        private Vector3 projectToFirstLineToAdjustFirstPoint()
        {
            // Passing true moves the first point onto the first edge.
            return projectToLineToAdjustPoint(true);
        }

        //this function returns a value that causes the new click to also be on the chosen line
        private Vector3 projectToLineToAdjustPoint(bool toFirstLine)
        {
            // The vector from the point being moved to the other click is projected onto the
            // chosen edge direction and added back. For example, with the edge along x, first at
            // (0,0,0) and second at (0.3,0.2,0), the projection is (0.3,0,0), giving (0.3,0,0) and
            // a measured distance of 0.2.
            Vector3 sourceVector = toFirstLine ? tempDim.secondClickMarker.transform.position - tempDim.firstClickMarker.transform.position : tempDim.firstClickMarker.transform.position - tempDim.secondClickMarker.transform.position;
            Vector3 lineVec = toFirstLine ? resultLine1B - resultLine1A : resultLine2B - resultLine2A;
            lineVec.Normalize();
            // Vector3.Project on a normalized direction keeps only the component along the edge,
            // so the result always lies on the edge's line.
            Vector3 projected = Vector3.Project(sourceVector, lineVec);
            return (toFirstLine ? tempDim.firstClickMarker.transform.position : tempDim.secondClickMarker.transform.position) + projected;
        }

        /// <summary>
        /// Measures straight between the two click markers without helper lines. For gaps of 0.03
        /// or less nothing is updated, so ticks, markers and label keep whatever state they already
        /// had.
        /// </summary>
        private void setupDimensionObjectsBetweenClickPoints()
        {
            Vector3 dottedVector = tempDim.secondClickMarker.transform.position - tempDim.firstClickMarker.transform.position;
            float distance = dottedVector.magnitude;
            dottedVector.Normalize();

            if (distance > 0.03)
            {
                tempDim.firstTickMarker.transform.up = dottedVector;
                tempDim.secondTickMarker.transform.up = dottedVector;
                tempDim.firstTickMarker.transform.position = tempDim.firstClickMarker.transform.position;
                tempDim.secondTickMarker.transform.position = tempDim.secondClickMarker.transform.position;
                tempDim.firstTickMarker.SetActive(true);
                tempDim.secondTickMarker.SetActive(true);

                //create ticks
                createAndFillTicks(tempDim.firstClickMarker.transform.position, dottedVector, distance, tempDim.dimensionLineMarker, ColorType.White);

                //dimension text
                showDimensionText(tempDim.firstClickMarker.transform.position, tempDim.secondClickMarker.transform.position, dottedVector, distance);
            }
        }

        /// <summary>
        /// Lazily builds each preview object that is still null, so it is safe to call on every hit
        /// and rebuilds everything after Dimension.destroy. Most objects are parented to this
        /// component with world-position-stays false and put on the built-in Ignore Raycast layer.
        /// </summary>
        private void initializeUIObjects()
        {
            if (tempDim.firstClickMarker == null)
            {
                tempDim.firstClickMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                tempDim.firstClickMarker.transform.SetParent(transform, false);
                // Each sphere gets its own copy of the loaded material, so later colour changes on
                // one marker do not touch the shared asset or the other marker.
                tempDim.firstClickMarker.GetComponent<MeshRenderer>().material = new Material((Resources.Load("Materials/ice_glow", typeof(Material))) as Material);
                tempDim.firstClickMarker.GetComponent<MeshRenderer>().material.SetColor("_Color", activeColor);
                tempDim.firstClickMarker.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", activeEmissiveColor());
                tempDim.firstClickMarker.transform.localScale = activeScale;
                tempDim.firstClickMarker.AddComponent<AudioSource>();
                tempDim.firstClickMarker.layer = LayerMask.NameToLayer("Ignore Raycast");
                tempDim.firstClickMarker.SetActive(false);
            }

            if (tempDim.secondClickMarker == null)
            {
                tempDim.secondClickMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                tempDim.secondClickMarker.transform.SetParent(transform, false);
                tempDim.secondClickMarker.GetComponent<MeshRenderer>().material = new Material((Resources.Load("Materials/ice_glow", typeof(Material))) as Material);
                tempDim.secondClickMarker.GetComponent<MeshRenderer>().material.SetColor("_Color", activeColor);
                tempDim.secondClickMarker.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", activeEmissiveColor());
                tempDim.secondClickMarker.transform.localScale = activeScale;
                tempDim.secondClickMarker.layer = LayerMask.NameToLayer("Ignore Raycast");
                tempDim.secondClickMarker.SetActive(false);
            }

            if (tempDim.firstTickMarker == null)
            {
                tempDim.firstTickMarker = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                tempDim.firstTickMarker.transform.SetParent(transform, false);
                tempDim.firstTickMarker.GetComponent<MeshRenderer>().material.SetColor("_Color", discColor);
                // A thin flat cylinder that acts as a disc. Orienting its up axis along the
                // measurement later makes the disc perpendicular to the dimension line.
                tempDim.firstTickMarker.transform.localScale = new Vector3(0.1f, 0.001f, 0.1f);
                tempDim.firstTickMarker.AddComponent<AudioSource>();
                tempDim.firstTickMarker.layer = LayerMask.NameToLayer("Ignore Raycast");
                tempDim.firstTickMarker.SetActive(false);
            }
            if (tempDim.secondTickMarker == null)
            {
                tempDim.secondTickMarker = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                tempDim.secondTickMarker.transform.SetParent(transform, false);
                tempDim.secondTickMarker.GetComponent<MeshRenderer>().material.SetColor("_Color", discColor);
                tempDim.secondTickMarker.transform.localScale = new Vector3(0.1f, 0.001f, 0.1f);
                tempDim.secondTickMarker.AddComponent<AudioSource>();
                tempDim.secondTickMarker.layer = LayerMask.NameToLayer("Ignore Raycast");
                tempDim.secondTickMarker.SetActive(false);
            }


            if (tempDim.lineHelperFirst == null)
            {
                tempDim.lineHelperFirst = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                tempDim.lineHelperFirst.transform.SetParent(transform, false);
                tempDim.lineHelperFirst.GetComponent<MeshRenderer>().material.SetColor("_Color", lockedColor);
                tempDim.lineHelperFirst.layer = LayerMask.NameToLayer("Ignore Raycast");
                tempDim.lineHelperFirst.SetActive(false);
            }
            if (tempDim.lineHelperSecond == null)
            {
                tempDim.lineHelperSecond = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                tempDim.lineHelperSecond.transform.SetParent(transform, false);
                tempDim.lineHelperSecond.GetComponent<MeshRenderer>().material.SetColor("_Color", activeColor);
                tempDim.lineHelperSecond.layer = LayerMask.NameToLayer("Ignore Raycast");
                tempDim.lineHelperSecond.SetActive(false);
            }

            if (tempDim.label == null)
            {
                // The label comes from a prefab and, unlike the other objects, is not parented or
                // moved to the Ignore Raycast layer here.
                tempDim.label = Instantiate(Resources.Load("FloatingPanelBillboardDimension", typeof(GameObject))) as GameObject;
                tempDim.label.SetActive(false);
            }

            if (lineNormalA == null)
            {
                lineNormalA = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                lineNormalA.transform.SetParent(transform, false);
                lineNormalA.GetComponent<MeshRenderer>().material.SetColor("_Color", Color.red);
                lineNormalA.layer = LayerMask.NameToLayer("Ignore Raycast");
                lineNormalA.SetActive(false);
            }
            if (lineNormalB == null)
            {
                lineNormalB = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                lineNormalB.transform.SetParent(transform, false);
                lineNormalB.GetComponent<MeshRenderer>().material.SetColor("_Color", Color.black);
                lineNormalB.layer = LayerMask.NameToLayer("Ignore Raycast");
                lineNormalB.SetActive(false);
            }
        }

        /// <summary>
        /// Places the discs at the adjusted ends, fills the dimension line between them, and draws
        /// one helper line from a click marker to its adjusted end. It has no minimum-length guard
        /// like setupDimensionObjectsBetweenClickPoints.
        /// </summary>
        private void setupDimensionObjects(Vector3 adjustedFirstPoint, Vector3 adjustedSecondPoint, bool helperOnSecond)
        {
            Vector3 dottedVector = adjustedSecondPoint - adjustedFirstPoint;
            float distance = dottedVector.magnitude;
            dottedVector.Normalize();

            tempDim.firstTickMarker.transform.up = dottedVector;
            tempDim.secondTickMarker.transform.up = dottedVector;
            tempDim.firstTickMarker.transform.position = adjustedFirstPoint;
            tempDim.secondTickMarker.transform.position = adjustedSecondPoint;
            tempDim.firstTickMarker.SetActive(true);
            tempDim.secondTickMarker.SetActive(true);

            //create ticks
            createAndFillTicks(adjustedFirstPoint, dottedVector, distance, tempDim.dimensionLineMarker, ColorType.White);

            //line helper
            showLineHelper(adjustedFirstPoint, adjustedSecondPoint, helperOnSecond);

            //dimension text
            showDimensionText(adjustedFirstPoint, adjustedSecondPoint, dottedVector, distance);
        }

        private void showLineHelper(Vector3 adjustedFirstPoint, Vector3 adjustedSecondPoint, bool helperOnSecond)
        {
            Vector3 dottedVector;
            GameObject clickMarker;
            // Chooses which click marker the helper starts from and which adjusted end it reaches.
            // The helper bridges the gap between where the user clicked and where the measurement
            // actually starts or ends.
            if (helperOnSecond)
            {
                clickMarker = tempDim.lineHelperSecond;
                // Unity's cylinder primitive is centred on its pivot, so the helper is placed at
                // the midpoint of the gap.
                tempDim.lineHelperSecond.transform.position = (tempDim.secondClickMarker.transform.position + adjustedSecondPoint) * 0.5f;
                dottedVector = adjustedSecondPoint - tempDim.secondClickMarker.transform.position;
            }
            else
            {
                clickMarker = tempDim.lineHelperFirst;
                tempDim.lineHelperFirst.transform.position = (tempDim.firstClickMarker.transform.position + adjustedFirstPoint) * 0.5f;
                dottedVector = adjustedFirstPoint - tempDim.firstClickMarker.transform.position;
            }

            clickMarker.transform.up = dottedVector.normalized;
            // The cylinder primitive is 2 units tall, so a y scale of half the gap length makes it
            // span the gap exactly. For example, a 0.1 gap gives a y scale of 0.05.
            clickMarker.transform.localScale = new Vector3(0.002f, dottedVector.magnitude * 0.5f, 0.002f);
            clickMarker.SetActive(true);
        }

        private void showDimensionText(Vector3 adjustedFirstPoint, Vector3 adjustedSecondPoint, Vector3 dottedVector, float distance)
        {
            // Sets the flip flag on the label's BillboardDimension when the measurement is within
            // 0.002 of straight vertical, by absolute dot product with up, and clears it
            // otherwise.
            if (Mathf.Abs(Mathf.Abs(Vector3.Dot(dottedVector, Vector3.up)) - 1.0f) < 0.002f)
            {
                tempDim.label.GetComponent<BillboardDimension>().flip = true;
            }
            else
            {
                tempDim.label.GetComponent<BillboardDimension>().flip = false;
            }

            // The label is anchored at the midpoint of the two adjusted ends, not the click
            // points.
            tempDim.label.GetComponent<BillboardDimension>().referencePoint = (adjustedFirstPoint + adjustedSecondPoint) * 0.5f;
            tempDim.label.GetComponent<BillboardDimension>().updatePosition();
            // Treats world units as meters. For example, 0.5 becomes 50 cm and 50 / 2.54 ≈ 19.685
            // inches, shown as 19.7" | 50.0 cm.
            float distanceCM = distance / 0.01f;
            float distanceInches = distanceCM / 2.54f;
            tempDim.label.GetComponentInChildren<Text>().text = string.Format("{0:F1}\"  |  {1:F1} cm", distanceInches, distanceCM);
            tempDim.label.SetActive(true);
        }

        /// <summary>
        /// Lays marker cylinders along origin + t·vec for t in (0, distance), reusing entries of
        /// the pooled list and creating new ones only when the list is too short. With
        /// doLastLineMarker false the spacing and size double and the cone is not placed. A
        /// distance short enough to give a count of 0 or 1 places nothing and hides the whole pool.
        /// </summary>
        private void createAndFillTicks(Vector3 origin, Vector3 vec, float distance, List<GameObject> line, ColorType colorType = ColorType.White, bool doLastLineMarker = true)
        {
            int lastIndex = -1;
            float multiplier = 1.0f;
            if (!doLastLineMarker)
            {
                multiplier = 2.0f;
            }
            // count is the number of spacings, truncated. For example, distance 0.21 with spacing
            // 0.02 gives count 10, so markers go at 0.021, 0.042, … up to 0.189. The final slot at
            // the far end is skipped by the check below.
            float count = (int)(distance / (0.02f * multiplier));
            for (int i = 0; i < count; i++)
            {
                if (i < count - 1)
                {
                    float d = distance * (i + 1) / count;

                    GameObject ui = null;
                    // Grows the pool only when needed. A scale is set only at creation, so each
                    // list must always be filled with the same multiplier; the calls shown keep
                    // dimension lines at 1 and edge previews at 2.
                    if (line.Count <= i)
                    {
                        ui = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                        ui.transform.SetParent(transform, false);
                        
                        ui.layer = LayerMask.NameToLayer("Ignore Raycast");
                        ui.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f) * multiplier;
                        line.Add(ui);
                    }
                    else
                    {
                        ui = line[i];
                    }

                    // White markers keep the default material untouched; other colours are written
                    // each time a marker is placed. RedYellow alternates by index to give the
                    // striped point-snap cross.
                    if (colorType != ColorType.White)
                    {
                        Color color = Color.white;
                        if (colorType == ColorType.Yellow)
                        {
                            color = Color.yellow;
                        }
                        else if (colorType == ColorType.RedYellow)
                        {
                            color = i % 2 == 0 ? Color.red : Color.yellow;
                        }
                        ui.GetComponent<MeshRenderer>().material.SetColor("_Color", color);
                    }


                    ui.transform.up = vec;
                    ui.transform.position = origin + d * vec;
                    ui.SetActive(true);
                    // The cone sits on the third slot from the end. With count 10 that is i = 7,
                    // at 0.21 × 8 / 10 = 0.168, and it points along vec.
                    if (doLastLineMarker && i == count - 3)
                    {
                        if (tempDim.lastLineMarker == null)
                        {
                            tempDim.lastLineMarker = Instantiate(Resources.Load("cone", typeof(GameObject)) as GameObject);
                            tempDim.lastLineMarker.transform.SetParent(transform, false);
                            tempDim.lastLineMarker.layer = LayerMask.NameToLayer("Ignore Raycast");
                            tempDim.lastLineMarker.transform.localScale = new Vector3(0.02f, 0.04f, 0.02f);
                        }

                        tempDim.lastLineMarker.transform.up = vec;
                        tempDim.lastLineMarker.transform.position = origin + d * vec;
                        tempDim.lastLineMarker.SetActive(true);
                    }

                    lastIndex = i;
                }
            }
            // Pooled markers beyond the last one placed (the skipped last slot included) are
            // hidden rather than destroyed.
            for (int i = lastIndex + 1; i < line.Count; i++)
            {
                line[i].SetActive(false);
            }
        }

        /// <summary>
        /// Colour choice for createAndFillTicks.
        /// </summary>
        private enum ColorType { White, Yellow, RedYellow };

        /// <summary>
        /// The two pick states: choosing the first end, then the second.
        /// </summary>
        public enum MeasuringState { PrePickFirst, PrePickSecond };

        /// <summary>
        /// The snap kind of a pick: a mesh vertex, a mesh edge, or just the surface plane that was
        /// hit.
        /// </summary>
        public enum SnapType { Point, Line, Plane };

        /// <summary>
        /// Turn vertex and edge snapping on or off independently. With both off, every pick is a
        /// plane pick.
        /// </summary>
        internal bool snappingToPoint = true;
        internal bool snappingToLine = true;
        /// <summary>
        /// The snap kind of each pick, reset to Plane on every engage and disengage.
        /// </summary>
        SnapType firstSnapType = SnapType.Plane;
        SnapType secondSnapType = SnapType.Plane;

        /// <summary>
        /// World-space endpoints of the nearest edge for the first and second pick. They are filled
        /// only by edge snaps and keep their last values otherwise, so the second-pick logic reads
        /// them only when the matching kind is Line.
        /// </summary>
        Vector3 resultLine1A = Vector3.zero;
        Vector3 resultLine1B = Vector3.zero;
        Vector3 resultLine2A = Vector3.zero;
        Vector3 resultLine2B = Vector3.zero;
        /// <summary>
        /// In-surface axes of the last vertex snap, used to draw the point-snap cross.
        /// </summary>
        Vector3 pointVec1 = Vector3.zero;
        Vector3 pointVec2 = Vector3.zero;

        bool engaged = false;

        /// <summary>
        /// Two-state pick machine. It advances on the first click, returns to PrePickFirst on
        /// commit, cancel or toggle, and never leaves those two values.
        /// </summary>
        MeasuringState state = MeasuringState.PrePickFirst;

        /// <summary>
        /// Committed measurements. Their objects live until the next setEngaged call destroys them.
        /// </summary>
        List<Dimension> listOfDimensions = new List<Dimension>();

        /// <summary>
        /// The single preview dimension. Its objects are created lazily, reused across
        /// measurements, and destroyed only by setEngaged.
        /// </summary>
        Dimension tempDim = new Dimension();

        internal float measuringToolStartTime;

        /// <summary>
        /// Callback shape used by clickMeasureToolButton; the same parameters are forwarded to
        /// whichever callback runs.
        /// </summary>
        internal delegate void toggleMeasureToolAction(params object[] parameters);

        /// <summary>
        /// Planes through the hit point with the hit normal, written only for unsnapped picks. The
        /// first one stays fixed after the first click because only the current pick's plane is
        /// written.
        /// </summary>
        internal Plane hitPlaneFirst;
        internal Plane hitPlaneSecond;

        /// <summary>
        /// Unlocked marker colour; it also feeds activeEmissiveColor.
        /// </summary>
        private static Color activeColor = new Color(158.0f / 255.0f, 253.0f / 255.0f, 231.0f / 255.0f, 0.75f);
        private static Color lockedColor = new Color(0, 144.0f / 255.0f, 152.0f / 255.0f);
        private static Vector3 activeScale = new Vector3(0.04f, 0.04f, 0.04f);
        /// <summary>
        /// Half of activeScale, so a locked first marker shrinks visibly when clicked.
        /// </summary>
        private static Vector3 lockedScale = new Vector3(0.02f, 0.02f, 0.02f);
        private static Color discColor = new Color(0.4f, 0.4f, 0.4f, 0.7f);

        /// <summary>
        /// Applies both to vertex distances and to edge distances from the raw hit point.
        /// </summary>
        private const float SNAP_DISTANCE_THRESHOLD = 0.1f; //in meters

        private GameObject lineNormalA;
        private GameObject lineNormalB;

        /// <summary>
        /// Groups every object of one measurement. The preview uses all of its fields; committed
        /// clones fill only the discs, label and line markers.
        /// </summary>
        public class Dimension
        {
            internal List<GameObject> edgeMarkerA = new List<GameObject>();
            internal List<GameObject> edgeMarkerB = new List<GameObject>();

            internal List<GameObject> dimensionLineMarker = new List<GameObject>();
            internal GameObject firstClickMarker;
            internal GameObject secondClickMarker;

            internal GameObject lastLineMarker;

            internal GameObject label;
            internal GameObject firstTickMarker;
            internal GameObject secondTickMarker;

            internal GameObject lineHelperFirst;
            internal GameObject lineHelperSecond;

            /// <summary>
            /// Destroys every object the dimension owns and nulls the single references, so a later
            /// initializeUIObjects rebuilds them. Pooled lists are cleared so no destroyed objects
            /// remain in them.
            /// </summary>
            internal void destroy()
            {
                foreach (GameObject go in dimensionLineMarker)
                {
                    GameObject.Destroy(go);
                }
                dimensionLineMarker.Clear();

                if (lastLineMarker != null)
                {
                    GameObject.Destroy(lastLineMarker);
                }

                foreach (GameObject go in edgeMarkerA)
                {
                    GameObject.Destroy(go);
                }
                edgeMarkerA.Clear();

                foreach (GameObject go in edgeMarkerB)
                {
                    GameObject.Destroy(go);
                }
                edgeMarkerB.Clear();

                GameObject.Destroy(firstClickMarker);
                GameObject.Destroy(secondClickMarker);
                GameObject.Destroy(firstTickMarker);
                GameObject.Destroy(secondTickMarker);
                GameObject.Destroy(label);
                if (lineHelperFirst != null)
                {
                    GameObject.Destroy(lineHelperFirst);
                }
                if (lineHelperSecond != null)
                {
                    GameObject.Destroy(lineHelperSecond);
                }

                firstClickMarker = null;
                secondClickMarker = null;
                firstTickMarker = null;
                secondTickMarker = null;
                label = null;
                lineHelperFirst = null;
                lineHelperSecond = null;
                lastLineMarker = null;
            }
            /// <summary>
            /// Hides the preview without destroying it and restores the first marker's unlocked
            /// colour, emission and scale. The click markers, helpers and label must already exist,
            /// so this relies on initializeUIObjects having run since the last destroy.
            /// </summary>
            internal void reset()
            {
                foreach (GameObject go in dimensionLineMarker)
                {
                    go.SetActive(false);
                }
                resetPreviewEdgeMarkers();
                firstClickMarker.SetActive(false);
                secondClickMarker.SetActive(false);
                lineHelperFirst.SetActive(false);
                lineHelperSecond.SetActive(false);
                label.SetActive(false);
                if (lastLineMarker != null)
                {
                    lastLineMarker.SetActive(false);
                }
                firstClickMarker.GetComponent<MeshRenderer>().material.SetColor("_Color", activeColor);
                firstClickMarker.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", activeEmissiveColor());
                firstClickMarker.transform.localScale = activeScale;
            }
            /// <summary>
            /// Hides both edge-preview pools; the objects are kept for reuse.
            /// </summary>
            internal void resetPreviewEdgeMarkers()
            {
                foreach (GameObject go in edgeMarkerA)
                {
                    go.SetActive(false);
                }
                foreach (GameObject go in edgeMarkerB)
                {
                    go.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Packs the active colour into a Vector4 that SetColor accepts through Unity's implicit
        /// Vector4-to-Color conversion, giving the same channels as activeColor.
        /// </summary>
        private static Vector4 activeEmissiveColor()
        {
            return new Vector4(activeColor.r, activeColor.g, activeColor.b, activeColor.a);
        }
    }

}

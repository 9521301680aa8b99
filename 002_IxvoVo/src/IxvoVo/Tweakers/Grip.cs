using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo.Tweakers;
using System;
using UnityEngine;

namespace IxvoVo.Tweakers {
    /// <summary>
    /// One handle of a grip tweaker, built from a wire GripData. Positions and dimensions are held
    /// in meters; unitMultiplier's last entry is rescaled so it maps meters to the displayed unit.
    /// </summary>
    public class Grip {

        public static readonly string DEFAULT_PAINTER = "DEFAULT";
        public static readonly string WIDTH_PAINTER = "WIDTH_PAINTER";
        public static readonly string HEIGHT_PAINTER = "HEIGHT_PAINTER";
        public static readonly string ANCHOR_GRIP_PAINTER = "ANCHOR_GRIP_PAINTER";
        public static readonly string NULL_PAINTER = "NULL_PAINTER";
        public static readonly string ELNEMEX_WALLHEIGHT = "ELNEMEX_WALLDIM";
        public static readonly string TRANSLATEGRIPHEIGHT_PAINTER = "TRANSLATEZ_GRIP";
        public static readonly string TRANSLATEGRIPXY_PAINTER = "TRANSLATEXY_GRIP";

        public static readonly string CLIENT_TYPE_3D = "Client_ZENBEVIO";

        private Vector3 pos;
        private Vector3 dir;
        private Vector3 anchorPos;
        private Color color;
        private string id;
        private string displayText;
        private double dimension;
        private long selectedEntityId;
        private float rotation;
        private bool useFixedDimensions;
        private float[] fixedDimensions;
        private GripPainter gripPainter;

        public double[] unitMultiplier { get; private set; }
        public int unitDenominator { get; private set; }
        public string[] unitSymbol { get; private set; }

        public Vector3 Position { get { return pos; } }
        public Vector3 AnchorPosition { get { return anchorPos; } }
        public Vector3 Direction { get { return dir; } }
        public float Rotation { get { return rotation; } }
        public Color Color { get { return color; } }
        public string Id { get { return id; } }
        public string DisplayText { get { return displayText; } }
        public double Dimension { get { return dimension; } }
        public long SelectedEntityId { get { return selectedEntityId; } }
        public bool UseFixedDimensions { get { return useFixedDimensions;  } }
        public float[] FixedDimensions { get { return fixedDimensions;  } }

        public Vector3 GameObjectInsertionPoint { get; internal set; }
        public GameObject gameObject { get; internal set; }

        public Grip(GripTweakerData gtd, GripData gd, long selectedEntityId) {
            // Update non-unit related fields
            this.id = gd.getId();
            this.pos = gd.getPos();
            this.anchorPos = gd.getAnchorPos();
            this.dir = gd.getDir();
            this.displayText = gd.getDisplayText();
            this.color = gd.getColor();
            this.rotation = gd.getRotation();
            this.selectedEntityId = selectedEntityId;

            // Update unit related fields, however
            // in this case meter is the reference unit. 
            // So, we will convert "meter" to inches here.
            // DO NOT MODIFY unitDenominator here
            unitMultiplier = new double[gtd.getUnitMultiplier().Length];
            // Only the last multiplier is scaled by METERS_TO_INCHES; earlier entries convert
            // between display units and are left as sent. With multipliers {1/12, 1}, the last
            // becomes about 39.37, giving inches per meter, while 1/12 still gives feet per inch.
            for (int i = 0; i < gtd.getUnitMultiplier().Length; ++i) {
                if (i == gtd.getUnitMultiplier().Length - 1) {
                    unitMultiplier[i] = gtd.getUnitMultiplier()[i] * ConversionUtilities.METERS_TO_INCHES;
                } else {
                    unitMultiplier[i] = gtd.getUnitMultiplier()[i];
                }
            }
            unitDenominator = gtd.getUnitDenominator();
            unitSymbol = gtd.getUnitSymbol();
            // Runs before useFixedDimensions is set, so this always takes the unit-rounding
            // branch, never the fixed-dimension snap.
            dimension = RoundOffDimension(((double)gd.getDimension()) * ConversionUtilities.INCHES_TO_METERS);

            // The grip width must conform to fixed dimensions if so requested.
            // Note that we clear the fixedDimensions array first!
            useFixedDimensions = gd.UseFixedDimensions();
            // When fixed dimensions are off, fixedDimensions stays null; RoundOffDimension only
            // reads it when the flag is set.
            if (useFixedDimensions) {
                fixedDimensions = new float[gd.getFixedDimensions().Length];
                for (int i = 0; i < fixedDimensions.Length; ++i) {
                    fixedDimensions[i] = gd.getFixedDimensions()[i] * ConversionUtilities.INCHES_TO_METERS;
                }
            }
        }

        // Copy Constructor
        public Grip(Grip grip) {
            this.id = grip.id;
            this.pos = grip.pos;
            this.dir = grip.dir;
            this.gripPainter = grip.gripPainter;
            this.displayText = grip.displayText;
            this.anchorPos = grip.anchorPos;
            this.unitDenominator = grip.unitDenominator;
            this.unitMultiplier = grip.unitMultiplier;
            this.color = new Color(grip.color.r, grip.color.g, grip.color.b, grip.color.a);
            this.dimension = grip.dimension;
            this.unitSymbol = grip.unitSymbol;
            this.rotation = grip.rotation;
        }

        internal void Clear() {
            if (gameObject != null) {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        // returns true if the current grip and passed in grip have the same
        // id and color, along with very similar positions, directions,
        // dimensions and rotations
        public bool EpsilonEquals(System.Object o, float epsilon) {
            if (o is Grip) {
                Grip grip = o as Grip;
                return this.id.Equals(grip.id) &&
                       epsilonEquals(this.pos, grip.pos, epsilon) &&
                       epsilonEquals(this.dir, grip.dir, epsilon) &&
                       this.color.Equals(grip.color) &&
                       isSameDouble(this.dimension, grip.dimension, epsilon) &&
                       isSameDouble(this.rotation, grip.rotation, epsilon);
            }

            return false;
        }

        private bool epsilonEquals(Vector3 pos1, Vector3 pos2, float epsilon) {
            return isSameDouble(pos1.x, pos2.x, epsilon) &&
               isSameDouble(pos1.y, pos2.y, epsilon) &&
               isSameDouble(pos1.z, pos2.z, epsilon);
        }

        private bool isSameDouble(double x1, double x2, double epsilon) {
            return Math.Abs(x1 - x2) < epsilon;
        }

        /// <summary>
        /// Unknown painter types fall back to the factory default. A painter may return no
        /// GameObject, and then nothing is parented or layered.
        /// </summary>
        internal void CreatePainter(GameObject parent, GripPainterFactory gripPainterFactory, string gripPainterType) {
            this.gripPainter = null;
            if (gripPainterFactory.GripPainters.ContainsKey(gripPainterType)) {
                gripPainter = gripPainterFactory.GripPainters[gripPainterType];
            } else {
                gripPainter = gripPainterFactory.DefaultGripPainter;
            }

            if (gripPainter != null) {
                this.gameObject = gripPainter.CreateGripGameObject(this, gripPainterFactory.ToolSet);

                // May not be necessary but lets make sure we are propogating the parent's local
                // position and rotation to the attached GameObject
                if (this.gameObject != null) {
                    // Local position and rotation are captured before reparenting and restored
                    // afterwards, so the values set by the painter are kept relative to the new
                    // parent.
                    var position = gameObject.transform.localPosition;
                    var rotation = gameObject.transform.localRotation;
                    this.gameObject.transform.parent = parent.transform;
                    this.gameObject.transform.localPosition = position;
                    this.gameObject.transform.localRotation = rotation;

                    // Make sure we set the layer so only we can see the grip.
                    this.gameObject.layer = parent.layer;
                    // We have to propogate the layer to all of the children, too.
                    foreach (Transform childTransform in this.gameObject.GetComponentsInChildren<Transform>()) {
                        // TextMesh objects don't inherit this gameObject's layer - we actually want a text
                        // mesh on layer "Default" to be visible for the camera that this layer is supposed to
                        // display
                        if (childTransform.gameObject.GetComponent<TextMesh>() != null) {
                            // Text mesh objects keep their own layer so the measurement label
                            // stays visible to its camera.
                            continue;
                        }
                        childTransform.gameObject.layer = parent.layer;
                    }
                }
            }
        }

        internal void SetDragDistAndPos(float dragDist, Vector3 dragPos) {
            if (gripPainter != null) {
                gripPainter.SetDragDist(this, dragDist);
                gripPainter.SetDragPos(this, dragPos);
                gripPainter.UpdateMeasurementText(this, dragDist, dragPos);
            }
        }

        internal bool ContainsObject(GameObject draggingObject) {
            return gripPainter != null && gripPainter.ContainsObject(this, draggingObject);
        }

        internal Vector3 CalculateDraggingPointAndDistance(Vector3 worldPoint, ref float dragDist) {
            Vector3 dragPoint = worldPoint;
            if (gripPainter != null) {
                dragPoint = gripPainter.CalculateDraggingPointAndDistance(this, worldPoint, ref dragDist);
            }
            return dragPoint;
        }

        internal Plane CalculateDraggingPlane(GripTweakerToolSet gripTweakerToolSet) {

            if (gripPainter != null) {
                return gripPainter.CalculateDraggingPlane(this, gripTweakerToolSet);
            }
            // With no painter, the drag plane passes through the grip and contains both the grip
            // direction and a direction perpendicular to the camera view. The plane then faces the
            // viewer as much as possible while still allowing motion along the grip.
            Vector3 pos = Position;
            pos = gripTweakerToolSet.transform.TransformPoint(pos);

            Vector3 dir = Direction;
            dir = gripTweakerToolSet.transform.TransformVector(dir).normalized;

            Vector3 cameraDir = ClientChooser.getMainCamera().transform.forward;
            Vector3 cross = Vector3.Cross(dir, cameraDir);
            return new Plane(Vector3.Cross(dir, cross), pos);
        }

        /// <summary>
        /// Snaps a dimension in meters. With fixed dimensions it chooses the nearest fixed value,
        /// and an empty list leaves the input unchanged. Otherwise it rounds to 1/unitDenominator
        /// of the display unit. With an inch multiplier of about 39.37 and a denominator of 16, 0.5
        /// m becomes 19.685 in, rounds to 315/16, and converts back to about 0.50006 m.
        /// </summary>
        internal double RoundOffDimension(double dimension) {
            if (useFixedDimensions) {
                // Find closest fixed dimension and use it
                float fixedDimension = float.MaxValue;
                float minDimDiff = float.MaxValue;
                for (int i = 0; i < fixedDimensions.Length; ++i) {
                    float diff = (float)Math.Abs(dimension - fixedDimensions[i]);
                    if (diff < minDimDiff) {
                        minDimDiff = diff;
                        fixedDimension = fixedDimensions[i];
                    }
                }
                if (fixedDimension != float.MaxValue) {
                    dimension = fixedDimension;
                }

                return dimension;
            } else {
                // The displayed measurement is the width of the wall corresponding 
                // to the grip calculated from the user-level toolbars.
                // Convert the passed-in dimension to that user-displayed dimension.
                return Math.Round(dimension * unitMultiplier[unitMultiplier.Length - 1] * unitDenominator) / unitDenominator / unitMultiplier[unitMultiplier.Length - 1];
            }
        }

        /// <summary>
        /// offset is in meters. The result is "displayText = " followed by an optional primary
        /// unit, the secondary value, an optional reduced fraction, and the unit symbol.
        /// </summary>
        internal string UpdateMeasurementText(float offset) {
            // The server side of native uses inches, not meters, so we need to always convert
            // to inches
            double measurementText = offset * unitMultiplier[unitMultiplier.Length - 1];

            // Round off to desired precision
            measurementText = Math.Round(measurementText * unitDenominator) / unitDenominator;

            // Convert to text
            string text;
            if (displayText.Length == 0) {
                text = "";
            } else {
                text = displayText + " = ";
            }
            // Handle Zero case explicitly
            if (measurementText == 0) {
                text += "0";
            } else {
                // Handle negative case
                if (measurementText < 0) {
                    text += "-";
                }
                measurementText = Math.Abs(measurementText);

                bool isDisplayFraction = IsDisplayFraction();

                // Primary unit
                measurementText = ComposePrimaryUnitString(measurementText, ref text);
                // Secondary unit
                measurementText = ComposeSecondaryUnitString(measurementText, isDisplayFraction, ref text);
                // Fractional part
                if (isDisplayFraction) {
                    ComposeFractionalUnitString(measurementText, ref text);
                }
            }
            // Add units at the end if not already present.
            if (unitSymbol.Length > 0 && !text.EndsWith(unitSymbol[0])) {
                text += unitSymbol[unitSymbol.Length - 1];
            }
            return text;
        }

        private double ComposePrimaryUnitString(double d, ref string text) {
            // Splits off whole primary units only when there are exactly two multipliers. With
            // 1/12 and 30 inches, floor(2.5) gives 2 and leaves 6 inches.
            if (unitMultiplier.Length == 2) {
                // This case only makes sense when there are two units.
                double primary = Math.Floor(d * unitMultiplier[0]);
                d -= (primary / unitMultiplier[0]);
                if (primary > 0) {
                    text += primary.ToString() + unitSymbol[0];
                }
            }
            return d;
        }

        private double ComposeSecondaryUnitString(double d, bool displayFraction, ref string text) {
            double secondary = d;
            string b = "";
            // If we already have a primary unit string, we need to separate the
            // secondary unit string from it. We can't use '-' as the separator,
            // since it is displayed for negative values
            if (unitMultiplier.Length == 2 && unitSymbol.Length > 0 && text.EndsWith(unitSymbol[0])) {
                // Primary and secondary parts are joined with " - ", as in "2' - 6", so the
                // separator does not read as a minus sign.
                b = " - ";
            }
            // In fraction mode only the whole number is printed here; the remainder is passed on
            // to become a fraction.
            if (displayFraction) {
                // We want to show "2.25 ft" and not "2 ft - 0.25 ft"
                secondary = Math.Floor(d);
            }
            d -= secondary;
            if (secondary > 0) {
                if (!displayFraction) {
                    secondary = Math.Round(secondary * unitDenominator) / unitDenominator;
                }
                text += (b + secondary.ToString());
            }

            return d;
        }

        private double ComposeFractionalUnitString(double d, ref string text) {
            // The threshold ignores floating leftovers from the subtractions above.
            if (d > 0.00001) {  // to avoid rounding issues
                int numerator = ((int)Math.Round(d * unitDenominator));
                int denominator = unitDenominator;
                // possibly reduce the fraction
                if (numerator > 1) {
                    // Trial division by divisor pairs up to the square root. Each time a divisor
                    // also divides the denominator, both are divided by it. With 12/16, i=2 gives
                    // the pair {6,2}; 6 does not divide 16, but 2 does, giving 6/8. Later divisors
                    // reduce it further to 3/4.
                    for (int i = 1; i <= Math.Sqrt(numerator); ++i) {
                        if (numerator % i == 0) {
                            int[] possMultipliers = { numerator / i, i };
                            for (int j = 0; j < 2; ++j) {
                                int mult = possMultipliers[j];
                                if (mult > 1) {
                                    if (denominator % mult == 0) {
                                        numerator /= mult;
                                        denominator /= mult;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                }
                // A remainder that rounds up to a whole unit prints no fraction, so that whole
                // unit is dropped from the display.
                if (numerator != denominator) {
                    text += (" " + numerator.ToString() + "/" + denominator.ToString());
                }
            }

            return d;
        }

        private bool IsDisplayFraction() {
            // Fractions are displayed only when the logarithm to base 10
            // of the unitDenominator is not a whole number. For example,
            // a denominator of 16 shows 3/16 inch, while 10 shows decimals.
            double log10 = Math.Log10(unitDenominator);
            // Powers of ten, such as 1, 10 and 100, give decimals. Any other denominator gives
            // fractions.
            return Math.Abs(Math.Round(log10) - log10) > 0.001;
        }

        internal void UpdateCamera() {
            if (gripPainter != null) {
                gripPainter.UpdateCamera(this);
            }
        }
    }
}

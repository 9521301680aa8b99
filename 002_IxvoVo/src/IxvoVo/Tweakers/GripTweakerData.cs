/*
 * Carries the grips for one tweaked selection plus its bounds and display-unit settings. Grip
 * reads the unit arrays, and GripTweakerToolSet reads the grip list and the bounds of the first
 * item only.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo.Tweakers {
    [ForgedComplexType]
    public class GripTweakerData: TransformTweakerData {
        [ForgedComplexElement]
        private List<GripData> data = new List<GripData>();

        [ForgedComplexElement]
        private float[] min;
        [ForgedComplexElement]
        private float[] max;
        [ForgedComplexElement]
        private double[] unitMultiplier;
        [ForgedComplexElement]
        private int unitDenominator;
        [ForgedComplexElement]
        private string[] unitSymbol;

        public GripTweakerData() { }

        public void add(GripData data) { this.data.Add(data); }
        /// <summary>
        /// Returns a new list, so callers can't add or remove grips here, though the GripData
        /// objects themselves are shared.
        /// </summary>
        public List<GripData> getGripData() { return new List<GripData>(data); }

        /// <summary>
        /// Unlike GripData positions, min and max are read without an axis swap or unit conversion.
        /// </summary>
        public Vector3 getMin() {
            return new Vector3(min[0], min[1], min[2]);
        }

        public void setMin(Vector3 min) {
            this.min = new float[] { min.x, min.y, min.z };
        }

        public Vector3 getMax() {
            return new Vector3(max[0], max[1], max[2]);
        }

        public void setMax(Vector3 max) {
            this.max = new float[] { max.x, max.y, max.z };
        }

        /// <summary>
        /// Grip scales the last multiplier by METERS_TO_INCHES and keeps the denominator and
        /// symbols as given.
        /// </summary>
        public double[] getUnitMultiplier() { return unitMultiplier; }
        public int getUnitDenominator() { return unitDenominator; }
        public string[] getUnitSymbol() { return unitSymbol; }
    }
}

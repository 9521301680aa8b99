/*
 * Depth-of-field parameters for a bookmark: an enabled flag, focus plane depth and a shallow/deep
 * factor, with defaults and limits given in inches and converted to meters. Constructors, copy and
 * restoreDefaults all go through the setters, which store values as given without checking them
 * against the limits. Two static helpers convert linearly between the shallow/deep factor and a
 * focal length.
 */
using Assets.IxvoVo.Scripts.Utilities;
using System;
 
namespace AldeVan
{
    [Serializable]
    public class DOFEffectSettings
    {
        public const bool DEFAULT_DOF_IS_ENABLED = false;
        /// <summary>
        /// Default depth is 200 inches and the focal plane range runs from 0 to 1200 inches, both
        /// converted to meters.
        /// </summary>
        public static readonly float DEFAULT_DOF_FOCUS_PLANE_DEPTH = 200f * ConversionUtilities.INCHES_TO_METERS;
        public const float DEFAULT_DOF_SHALLOW_DEEP_FACTOR = 0.25f;
        public const float MINIMUM_FOCAL_PLANE_DISTANCE = 0.0f;
        public static readonly float MAXIMUM_FOCAL_PLANE_DISTANCE = 1200f * ConversionUtilities.INCHES_TO_METERS;
        public const float MINIMUM_SHALLOW_DEEP_FACTOR = 0.0f;
        public const float MAXIMUM_SHALLOW_DEEP_FACTOR = 1.0f;
        /// <summary>
        /// The minimum focal length constant is larger than the maximum, so a factor of 0 maps to
        /// focal length 300 and a factor of 1 to 0.
        /// </summary>
        public const float MINIMUM_FOCAL_LENGTH_FACTOR = 300.0f;
        public const float MAXIMUM_FOCAL_LENGTH_FACTOR = 0.0f;

        bool dofEnabled;
        float focusPlaneDepth;
        float shallowDeepFactor;

        public DOFEffectSettings() : this(DEFAULT_DOF_IS_ENABLED, DEFAULT_DOF_FOCUS_PLANE_DEPTH, DEFAULT_DOF_SHALLOW_DEEP_FACTOR)
        { }

        public void restoreDefaults()
        {
            setDofEnabled(DEFAULT_DOF_IS_ENABLED);
            setFocusPlaneDepth(DEFAULT_DOF_FOCUS_PLANE_DEPTH);
            setShallowDeepFactor(DEFAULT_DOF_SHALLOW_DEEP_FACTOR);
        }

        public DOFEffectSettings(bool dofEnabled, float focusPlaneDepth, float shallowDeepFactor)
        {
            setDofEnabled(dofEnabled);
            setFocusPlaneDepth(focusPlaneDepth);
            setShallowDeepFactor(shallowDeepFactor);
        }

        /// <summary>
        /// Reads the source's private fields directly; src must be non-null.
        /// </summary>
        public void copy(DOFEffectSettings src)
        {
            setDofEnabled(src.dofEnabled);
            setFocusPlaneDepth(src.focusPlaneDepth);
            setShallowDeepFactor(src.shallowDeepFactor);
        }

        public bool isDofEnabled()
        {
            return dofEnabled;
        }

        public void setDofEnabled(bool dofEnabled)
        {
            this.dofEnabled = dofEnabled;
        }

        public float getFocusPlaneDepth()
        {
            return focusPlaneDepth;
        }

        public void setFocusPlaneDepth(float focusPlaneDepth)
        {
            this.focusPlaneDepth = focusPlaneDepth;
        }

        public float getShallowDeepFactor()
        {
            return shallowDeepFactor;
        }

        public void setShallowDeepFactor(float shallowDeepFactor)
        {
            this.shallowDeepFactor = shallowDeepFactor;
        }

        static internal float focalLengthToShallowDeepFactor(float focalLength)
        {
            // Example: focal length 150 gives (150 - 300) / (0 - 300) = 0.5, and 300 gives 0.
            return (focalLength - MINIMUM_FOCAL_LENGTH_FACTOR) / (MAXIMUM_FOCAL_LENGTH_FACTOR - MINIMUM_FOCAL_LENGTH_FACTOR);
        }

        static internal float shallowDeepFactorToFocalLength(float shallowDeepFactor)
        {
            // Inverse of the method above: the default factor 0.25 gives 0.25 * (0 - 300) + 300 =
            // 225.
            return (shallowDeepFactor * (MAXIMUM_FOCAL_LENGTH_FACTOR - MINIMUM_FOCAL_LENGTH_FACTOR)) + MINIMUM_FOCAL_LENGTH_FACTOR;
        }
    }
}

/*
 * Declares the nested types of the partial EntityManager class: two internal interfaces and a set
 * of enums and a struct. EntityProcessor turns a GameObject into an EntityComponent and applies
 * message data to it. EntityMeshDataProcessor handles the string-keyed mesh parameter dictionaries
 * for a child GameObject: it gets or creates the mesh component, resolves a material name, applies
 * the parameters, and updates a derived shared material. The enums give fixed integer codes for
 * parameters, node kinds and results.
 */
using System.Collections.Generic;
using Assets.IxvoVo.Scripts.Camera;
using UnityEngine;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        /// <summary>
        /// ProcessEntity takes an EntityComponent, which GetOrCreateEntityComponent produces for a
        /// GameObject, so the component is obtained first and then filled from the message data.
        /// </summary>
        internal interface EntityProcessor
        {
            EntityComponent GetOrCreateEntityComponent(GameObject gameObject);
            void ProcessEntity(EntityComponent entity, net.zalvevex.wellania.namedpipe.messaging.message.MessageData msg);
        }

        /// <summary>
        /// Every method here receives the same meshParams dictionary, whose values are typed as
        /// object and must be cast by the implementer.
        /// </summary>
        internal interface EntityMeshDataProcessor
        {
            MeshComponent GetOrCreateMeshComponent(Dictionary<string, object> meshParams, EntityComponent entity,
                GameObject child);

            /// <summary>
            /// Takes a material name and returns a string, so an implementer can pass the given
            /// name through or substitute another one.
            /// </summary>
            string GetMaterial(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, string material); 
            void ProcessMeshParams(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child,
                MeshComponent meshComponent, MeshRenderer meshRenderer,
                Dictionary<AdditionalTextureType, AdditionalTextureTransferData> additionalTexturesData);

            void UpdateEntitySpecificMaterial(Dictionary<string, object> meshParams, Material derivedSharedMaterial);
        }

        /// <summary>
        /// Sun through Grid are pinned to 0 to 3, so their numbers stay the same even if members
        /// are reordered.
        /// </summary>
        public enum NodeType
        {
            Sun = 0,
            Sky = 1,
            VRPerformance = 2,
            Grid = 3,
            /// <summary>
            /// Takes the next implicit value, 4, which equals the number of node types only while
            /// it stays last.
            /// </summary>
            MAX_VALUES
        }

        /// <summary>
        /// Members without explicit values number from 0 in declaration order, here 0 to 3, so
        /// inserting or reordering members changes the codes of later ones. The same holds for the
        /// other unnumbered enums below.
        /// </summary>
        public enum PerformanceParameter
        {
            ENABLED,
            INNER_VISIBILITY_DISTANCE,
            VISIBILITY_FACTOR,
            OUTER_VISIBILITY_DISTANCE,
        }


        public enum SkyValuesEnum
        {
            ENABLED,
            POS_X,
            POS_Y,
            POS_Z,
            HUMIDITY,
            TRANSITION,
            EXTINCTION,
            WEATHER_CHOICE
        }

        public enum EnvironmentProbeParameters
        {
            Intensity,
            RefreshMode,
            ENV_PROBE_RADIUS,
            BackgroundQuality,
            NearClip,
            FarClip,
            ENV_PROBE_VISIBLE_DISTANCE,
            EnableBlending
        }

        public enum GridValuesEnum
        {
            Spacing,
            Color
        }

        public enum BackgroundPaintType
        {
            SOLID_COLOR,
            GRADIENT,
            IMAGE,
            SUN_SKY
        }

        public enum AttachActionResult
        {
            Succes,
            BoundingCubeFailed,
            AnimationOrderFailed,
            ReplaceObjectFailed
        }

        public enum AvatarPart
        {
            Head,
            Body,
            Head_Small,
            LeftHand,
            RightHand,
            /// <summary>
            /// Implicitly 5, the count of the avatar parts listed before it.
            /// </summary>
            MAX_VALUE
        }

        public enum AnimatingPathType
        {
            None,
            Line,
            Arc,
            Curve
        }

        public enum AnimateTransformType { AnimatePosition, AnimateRotationAboutPivot, AnimatePositionAlongPath };

        /// <summary>
        /// As a struct it is copied on assignment, so changing a copy leaves the original
        /// unchanged.
        /// </summary>
        internal struct GenericCommand_struct
        {
            public long entityId;
            public string action;
            public bool entityMeshesNotReadyError;
        };

        public enum MessageType { Update, Delete }

        public enum SpecialLoadFileState
        {
            Normal,
            Destroying
        }

        /// <summary>
        /// Numbered from 0 in order, ending with MP_CAST_SHADOWS at 23. A member added in the
        /// middle shifts every value after it.
        /// </summary>
        public enum MeshParams : int
        {
            MP_OVERRIDE_MAX_DISTANCE = 0,
            MP_MAX_DISTANCE,
            MP_FADE_MAX_DISTANCE,
            MP_NODE_ENABLED,
            MP_IS_VIDEO,
            MP_VIDEO_WIDTH,
            MP_VIDEO_HEIGHT,
            MP_IS_GUI_SHAPE,
            MP_U_MIN,
            MP_V_MIN,
            MP_U_MAX,
            MP_V_MAX,
            MP_IS_AVATAR_MESH,
            MP_AVATAR_MESH_PART,
            MP_LIGHT_BRIGHTNESS,
            MP_IS_STAGE_CHAPERONE,
            MP_IS_WORLD_CHAPERONE,
            MP_IS_FLOOR,
            MP_LIGHT_COLOR_ONLY,
            MP_CHAPERONE_VELOCITY_THRESHOLD,
            MP_FLOOR_INSIDE,
            MP_LIGHT_PULSATING_PERIOD,
            MP_FINISH_TILE_TYPE,
            MP_CAST_SHADOWS,
        }

        /// <summary>
        /// Runs from LIGHT_TYPE at 0 to GRID at 26, so MAX_VALUES is 27 and counts the parameters
        /// only while it remains last.
        /// </summary>
        private enum LightParameters
        {
            LIGHT_TYPE,
            POS_X,
            POS_Y,
            POS_Z,
            DIRECTION_X,
            DIRECTION_Y,
            DIRECTION_Z,
            ENABLED,
            INTENSITY,
            ATTENUATION_RANGE,
            RED,
            GREEN,
            BLUE,
            RADIUS,
            CAST_SHADOWS,
            SHADOW_SIZE,
            SHADOW_SOFTNESS,
            SHADOW_BIAS,
            SHADOW_DISTANCE,
            SPOT_CUTOFF_ANGLE,
            HAS_EMISSIVE_MATERIAL,
            AREA_TYPE,
            AREA_DIM1,
            AREA_DIM2,
            UNIFORM,
            PULSING_PERIOD,
            GRID,
            MAX_VALUES
        }

        /// <summary>
        /// The values are consecutive, 0 to 4, rather than powers of two, so they act as distinct
        /// type codes and cannot be combined bitwise as flags.
        /// </summary>
        private enum LightMask
        {
            LIGHT_POINT = 0,
            LIGHT_SPOT = 1,
            LIGHT_AMBIENT = 2,
            LIGHT_AREA_DISC = 3,
            LIGHT_TYPE_ENV_PROBE = 4,
        }
    }
}

/*
 * Painter for wall dimension grips that reuses AnchorBasedGripTweakerPainter unchanged; its single
 * override passes CreateMeasurement3DText straight to the base with identical arguments.
 */
using UnityEngine;
using Assets.IxvoVo.Scripts.Utilities;

namespace IxvoVo.Tweakers {
    class WallDimensionTweakerPainter : AnchorBasedGripTweakerPainter {

        protected override GameObject CreateMeasurement3DText(GameObject parent, GripTweakerToolSet toolSet, Grip grip, Vector3 p1, Vector3 p2, Color textColor, int fontSize)
        {
            return base.CreateMeasurement3DText(parent, toolSet, grip, p1, p2, textColor, fontSize);
        }
    }
}

/*
 * Base tweaker data holding one raw float array for a transform, stored and returned as the same
 * array without copying or conversion.
 */
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;


using UnityEngine;

namespace IxvoVo.Tweakers {
    public class TransformTweakerData : IxvoVo.Tweakers.TweakerData {
        [ForgedComplexElement]
        private float[] transform;

        public TransformTweakerData() { }

        public float[] getTransformRaw() { return transform; }
        public void setTransformRaw(float[] transform) { this.transform = transform; }

    }
}

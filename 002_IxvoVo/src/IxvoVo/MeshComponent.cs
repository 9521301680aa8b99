/*
 * A measurable mesh piece that carries material keys, scale and sign-flip data, mesh parameters, a
 * mesh id, an albedo color and a texture-skip flag, with no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace IxvoVo
{
    class MeshComponent : MeasureableComponent
    {
        public string Material;
        public string materialKey;
        public string classicMaterialKey;
        public string classicMaterial;
        internal bool negativeScale = false;
        internal Vector3 negateScale;
        internal Dictionary<string, object> meshParams;
        internal Vector3 scale;
        internal long meshId;
        internal Color albedo;
        internal bool ignoreTexture = false;
    }
}

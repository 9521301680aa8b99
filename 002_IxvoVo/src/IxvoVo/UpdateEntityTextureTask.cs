/*
 * A deferred Unity task that, when executed, asks the EntityManager singleton to assign a texture,
 * identified by id, to the material under materialKey for the flagged maps, and only logs if the
 * assignment fails.
 */
using UnigineApp;
using UnityEngine;
using System;

namespace IxvoVo
{
    internal class UpdateEntityTextureTask : AbstractUnityTask
    {
        String materialKey;
        long textureId;
        bool[] applicableMaps;
        public UpdateEntityTextureTask(String materialKey, long textureId, bool[] applicableMaps)
        {
            this.materialKey = materialKey;
            this.textureId = textureId;
            this.applicableMaps = applicableMaps;
        }
        public override void Execute()
        {
            if (!EntityManager.Instance.assignTextureToMaterial(textureId, materialKey, applicableMaps))
            {
                Debug.Log("Failed to assign texture " + textureId + " to material " + materialKey);
            }
        }
    }
}

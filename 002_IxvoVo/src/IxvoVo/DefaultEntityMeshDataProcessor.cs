/*
 * Turns a mesh's parameter dictionary into renderer state: shadow casting, an optional looping
 * video with 3D audio, registration of pulsing lights, and materials cached in EntityManager.
 * ProcessMeshParams works in a fixed order: renderer settings, light bookkeeping, the pre-material
 * hook, creation of any uncached materials under the Materials lock, restoreMaterial, a second
 * round of light bookkeeping, then the post-material hook. CreateMaterial stores an opaque
 * material and a translucent copy under each key. Subclasses change component types, key suffixes
 * or shaders by overriding the factory, the two hooks and CreateMaterial.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;

namespace IxvoVo
{
    class DefaultEntityMeshDataProcessor : MeshConstants, EntityManager.EntityMeshDataProcessor
    {
        /// <summary>
        /// Keeps the child's MeshComponent only when its runtime type is exactly MeshComponent. Any
        /// derived instance is destroyed (deferred to frame end) and a plain one is added.
        /// </summary>
        public virtual MeshComponent GetOrCreateMeshComponent(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child)
        {
            MeshComponent meshComponent = child.GetComponent<MeshComponent>();

            if (meshComponent != null && meshComponent.GetType().Equals(typeof(MeshComponent)))
            {
                return meshComponent;
            }
            else if (meshComponent != null)
            {
                GameObject.Destroy(meshComponent);
            }
            return child.AddComponent<MeshComponent>();
        }

        /// <summary>
        /// Returns the given material name unchanged unless the video flag is true, in which case
        /// the video material name replaces it. The entity and child arguments are not read.
        /// </summary>
        public string GetMaterial(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, string material)
        {
            if (meshParams.ContainsKey(IS_VIDEO) && (bool)meshParams[IS_VIDEO])
            {
                material = "ice_video";
            }

            return material;
        }

        public void ProcessMeshParams(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, MeshComponent meshComponent, MeshRenderer meshRenderer, Dictionary<EntityManager.AdditionalTextureType, EntityManager.AdditionalTextureTransferData> additionalTexturesData)
        {
            EntityManager em = EntityManager.Instance;
            // Shadows are turned off only for an explicit false. A missing key leaves the
            // renderer's shadow mode as it was.
            if (meshParams.ContainsKey(CAST_SHADOWS) && !((bool)meshParams[CAST_SHADOWS]))
            {
                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            }

            // Each call adds a fresh VideoPlayer and AudioSource, so processing the same child
            // twice gives it two of each.
            if (meshParams.ContainsKey(IS_VIDEO) && (bool)meshParams[IS_VIDEO])
            {
                VideoPlayer videoPlayer = child.AddComponent<VideoPlayer>();
                AudioSource audioSource = child.AddComponent<AudioSource>();

                // Fully spatial sound with linear rolloff: full volume up to 1 unit away, falling
                // to silence at 4 units.
                audioSource.spatialBlend = 1.0f;
                audioSource.maxDistance = 4.0f;

                audioSource.minDistance = 1.0f;
                audioSource.loop = true;
                audioSource.volume = 0.1f;
                audioSource.rolloffMode = AudioRolloffMode.Linear;

                // Sends audio track 0 of the video into the AudioSource, so the sound uses the 3D
                // settings above.
                videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                videoPlayer.SetTargetAudioSource(0, audioSource);

                videoPlayer.playOnAwake = true;
                videoPlayer.source = VideoSource.Url;
                videoPlayer.isLooping = true;
                // A missing or null name becomes "a", which selects the first clip below.
                var selectedVideo = meshParams.ContainsKey(VIDEO_NAME) ? (string)meshParams[VIDEO_NAME] : null;
                if (selectedVideo == null)
                {
                    selectedVideo = "a";
                }

                // Trimming first means " b " counts as a one-character name.
                selectedVideo = selectedVideo.Trim();

                // One-character names are indices into the fixed clip list. Longer strings skip
                // this block and are used as the URL as they are.
                if (selectedVideo.Length == 1)
                {
                    int selectedIndex = -1;
                    // Letters count from 'a' and digits from '1', so "a" and "1" both give 0, and
                    // "C" and "3" both give 2. "0" gives -1, and a symbol stays -1.
                    if (char.TryParse(selectedVideo.ToLower(), out char selectedChar))
                    {
                        if (char.IsLetter(selectedChar))
                        {
                            selectedIndex = selectedChar - 'a';
                        }
                        else if (char.IsDigit(selectedChar))
                        {
                            selectedIndex = selectedChar - '1';
                        }
                    }

                    // Indices 0 to 4 pick a clip. Anything else, such as "z" (25) or "0" (-1),
                    // falls back to the same clip as index 0.
                    switch (selectedIndex)
                    {
                        case 0:
                            selectedVideo = "https://media.example/Video/Video_Loop_01.mp4";
                            break;
                        case 1:
                            selectedVideo = "https://media.example/Video/Video_Loop_03.mp4";
                            break;
                        case 2:
                            selectedVideo = "https://media.example/Video/Video_Loop_04.mp4";
                            break;
                        case 3:
                            selectedVideo = "https://media.example/Video/Video_Loop_AAE.mp4";
                            break;
                        case 4:
                            selectedVideo = "https://media.example/Video/Video_Loop_Hangouts.mp4";
                            break;
                        default:
                            selectedVideo = "https://media.example/Video/Video_Loop_01.mp4";
                            break;
                    }
                }
                videoPlayer.url = selectedVideo;
            }

            bool isEmissive = false;

            // A mesh is emissive when its base material is the light material or when a brightness
            // above 0 is given. A brightness of 0 or less on its own does not make it emissive.
            if ((meshComponent.Material != null && meshComponent.Material.Equals("ice_light")) || (meshParams.ContainsKey(LIGHT_BRIGHTNESS) && (float)meshParams[LIGHT_BRIGHTNESS] > 0))
            {
                isEmissive = true;
            }
            if (isEmissive)
            {
                // Brightness and period are appended to the key, so meshes that differ in them get
                // separate cached materials. For example, key "k" with brightness 2 and period 3
                // becomes "k_2_3".
                if (meshParams.ContainsKey(LIGHT_BRIGHTNESS))
                {
                    meshComponent.materialKey = meshComponent.materialKey + "_" + meshParams[LIGHT_BRIGHTNESS];
                }
                if (meshParams.ContainsKey(LIGHT_PULSATING_PERIOD) && (float)meshParams[LIGHT_PULSATING_PERIOD] > 0)
                {
                    meshComponent.materialKey = meshComponent.materialKey + "_" + meshParams[LIGHT_PULSATING_PERIOD];

                    // em.Lights is the lock object for AnimatingLights, which holds at most one
                    // IceLight record per entity id.
                    lock (em.Lights)
                    {
                        EntityManager.IceLight iceLight = null;
                        // All pulsing meshes of one entity share this record. Materials and
                        // colours accumulate in it, while period, start phase and intensity are
                        // overwritten by each later mesh.
                        if (!em.AnimatingLights.ContainsKey(entity.Id))
                        {
                            iceLight = new EntityManager.IceLight();
                            em.AnimatingLights.Add(entity.Id, iceLight);
                        }
                        else
                        {
                            iceLight = em.AnimatingLights[entity.Id];
                        }

                        if (iceLight.materials == null)
                        {
                            iceLight.materials = new List<Material>();
                        }

                        // Reading meshRenderer.material gives the renderer its own material
                        // instance, and that instance is what the record holds.
                        iceLight.materials.Add(meshRenderer.material);
                        iceLight.pulsePeriod = (float)meshParams[LIGHT_PULSATING_PERIOD];
                        // A random phase between 0 and 1 inclusive.
                        iceLight.randomStart = UnityEngine.Random.Range(0f, 1f);
                        // Without a brightness entry the record keeps its intensity.
                        iceLight.maxIntensity = meshParams.ContainsKey(LIGHT_BRIGHTNESS) ? (float)meshParams[LIGHT_BRIGHTNESS] : iceLight.maxIntensity;
                        UnityEngine.Color albedo = meshRenderer.material.GetColor("_Color");

                        if (iceLight.albedos == null)
                        {
                            iceLight.albedos = new List<UnityEngine.Color>();
                        }

                        iceLight.albedos.Add(albedo);
                    }
                }
                else
                {
                    // A non-pulsing emissive mesh removes the entity's whole record, including
                    // materials added by earlier meshes of the same entity.
                    lock (em.Lights)
                    {
                        if (em.AnimatingLights.ContainsKey(entity.Id))
                        {
                            em.AnimatingLights.Remove(entity.Id);
                        }
                    }
                }

            }

            // Runs after the light suffixes are added, so any suffix a subclass appends ends up
            // last in the key used for the cache checks below.
            ProcessEntitySpecificMeshParamsPreMaterialCreation(meshParams, entity, child, meshComponent, meshRenderer);

            lock (em.Materials)
            {
                // Only uncached keys create a material, so the first mesh with a given key defines
                // the material every later mesh with that key shares. The reveal key and the
                // classic key are checked separately.
                if (!em.Materials.ContainsKey(meshComponent.materialKey))
                {
                    CreateMaterial(meshComponent.Material, meshParams, meshRenderer, isEmissive, meshComponent.albedo, meshComponent.materialKey, true, additionalTexturesData);
                }
                if (!em.Materials.ContainsKey(meshComponent.classicMaterialKey))
                {
                    // Classic materials pass reveal as false, so they get no second material and
                    // skip UpdateEntitySpecificMaterial.
                    CreateMaterial(meshComponent.classicMaterial, meshParams, meshRenderer, isEmissive, meshComponent.albedo, meshComponent.classicMaterialKey, false, additionalTexturesData);
                }

                // Runs for every mesh, whether its materials were just created or already cached.
                RenderingManager.Instance.restoreMaterial(meshRenderer);

                if (isEmissive)
                {
                    // The same bookkeeping runs again here, so the record also receives the
                    // renderer's material and colour as they are after restoreMaterial.
                    if (meshParams.ContainsKey(LIGHT_PULSATING_PERIOD) && (float)meshParams[LIGHT_PULSATING_PERIOD] > 0)
                    {
                        lock (em.Lights)
                        {
                            EntityManager.IceLight iceLight = null;
                            if (!em.AnimatingLights.ContainsKey(entity.Id))
                            {
                                iceLight = new EntityManager.IceLight();
                                em.AnimatingLights.Add(entity.Id, iceLight);
                            }
                            else
                            {
                                iceLight = em.AnimatingLights[entity.Id];
                            }

                            if (iceLight.materials == null)
                            {
                                iceLight.materials = new List<Material>();
                            }

                            iceLight.materials.Add(meshRenderer.material);
                            iceLight.pulsePeriod = (float)meshParams[LIGHT_PULSATING_PERIOD];
                            iceLight.randomStart = UnityEngine.Random.Range(0f, 1f);
                            iceLight.maxIntensity = meshParams.ContainsKey(LIGHT_BRIGHTNESS) ? (float)meshParams[LIGHT_BRIGHTNESS] : iceLight.maxIntensity;
                            UnityEngine.Color albedo = meshRenderer.material.GetColor("_Color");

                            if (iceLight.albedos == null)
                            {
                                iceLight.albedos = new List<UnityEngine.Color>();
                            }

                            iceLight.albedos.Add(albedo);
                        }
                    }
                    else
                    {
                        lock (em.Lights)
                        {
                            if (em.AnimatingLights.ContainsKey(entity.Id))
                            {
                                em.AnimatingLights.Remove(entity.Id);
                            }
                        }
                    }
                }
            }

            // Reset on every pass, so a mesh reprocessed without the colour-only flag goes back to
            // using its texture.
            meshComponent.ignoreTexture = false;
            if (isEmissive && meshParams.ContainsKey(LIGHT_COLOR_ONLY) && (bool)meshParams[LIGHT_COLOR_ONLY])
            {
                meshComponent.ignoreTexture = true; // for emissive mesh use the color for the pixel instead of the image.
            }

            // Runs last, so overrides see the final component state with materials already
            // assigned.
            ProcessEntitySpecificMeshParamsPostMaterialCreation(meshParams, entity, child, meshComponent, meshRenderer);
        }

        /// <summary>
        /// Empty by default. It runs before the cache lookups, so a change to materialKey or
        /// classicMaterialKey here decides which cached material the mesh gets.
        /// </summary>
        protected virtual void ProcessEntitySpecificMeshParamsPreMaterialCreation(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, MeshComponent meshComponent, MeshRenderer meshRenderer)
        {
        }
        /// <summary>
        /// Empty by default. It runs after materials are created and assigned.
        /// </summary>
        protected virtual void ProcessEntitySpecificMeshParamsPostMaterialCreation(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, MeshComponent meshComponent, MeshRenderer meshRenderer)
        {
        }

        /**
         * TransparencyMode :
         * 0 = Standard, 1 = Cutout, 2 = Fade, 3 = Transparency, (4 = None)
         */
        protected virtual void CreateMaterial(string material, Dictionary<string, object> meshParams, MeshRenderer mr, bool isEmissive, Color albedo, string materialKey, bool reveal, Dictionary<EntityManager.AdditionalTextureType, EntityManager.AdditionalTextureTransferData> additionalTexturesData)
        {
            EntityManager em = EntityManager.Instance;
            // Loads the material asset named in the argument, falling back to the matte asset. m
            // is a new Material built from it, so the edits below leave the loaded asset
            // untouched.
            Material resource = Resources.Load("Materials/" + material + EntityManager.MaterialExtension, typeof(Material)) as Material;

            // fall back if missing
            if (resource == null)
            {
                Debug.Log("Missing : " + material + EntityManager.MaterialExtension);
                resource = Resources.Load("Materials/ice_matte" + EntityManager.MaterialExtension, typeof(Material)) as Material;
            }

            Material m = new Material(resource);

            // The incoming albedo is tinted by the asset's colour: RGB values are multiplied and
            // alpha takes the smaller value. For example, albedo (1, 0.5, 0.5, 1) on asset colour
            // (0.8, 0.8, 0.8, 0.5) gives (0.8, 0.4, 0.4, 0.5).
            if (m.HasProperty("_Color"))
            {
                var meshColor = m.GetColor("_Color");
                albedo.r = albedo.r * meshColor.r;
                albedo.g = albedo.g * meshColor.g;
                albedo.b = albedo.b * meshColor.b;
                albedo.a = Mathf.Min(albedo.a, meshColor.a);
            }

            // Only reveal materials whose base name is listed in requiresSecondMaterial get an
            // extra material, stored under the same key.
            if (reveal && RenderingManager.requiresSecondMaterial.ContainsKey(material))
            {
                Material resource2 = Resources.Load("Materials/" + RenderingManager.requiresSecondMaterial[material] + EntityManager.MaterialExtension, typeof(Material)) as Material;
                if (resource2 != null)
                {
                    Material m2 = new Material(resource2);
                    em.SecondMaterials.Add(materialKey, m2);
                }
            }

            // Set before the emission step scales albedo, so _Color keeps the unscaled tint.
            m.SetColor("_Color", albedo);

            if (reveal)
            {
                UpdateEntitySpecificMaterial(meshParams, m);
            }

            // Emission is the tinted colour times the brightness, with alpha untouched. For
            // example, (0.8, 0.4, 0.4) with brightness 2 gives (1.6, 0.8, 0.8), above 1 as HDR
            // allows.
            if (isEmissive)
            {
                if (meshParams.ContainsKey(LIGHT_BRIGHTNESS))
                {
                    albedo.r *= (float)meshParams[LIGHT_BRIGHTNESS];
                    albedo.g *= (float)meshParams[LIGHT_BRIGHTNESS];
                    albedo.b *= (float)meshParams[LIGHT_BRIGHTNESS];
                }
                m.SetColor("_EmissionColor", albedo);
            }

            // Stage or world chaperone meshes are drawn at queue 4000, the overlay range, after
            // all transparent geometry.
            if ((meshParams.ContainsKey(IS_STAGE_CHAPERONE) && (bool)meshParams[IS_STAGE_CHAPERONE])
                || (meshParams.ContainsKey(IS_WORLD_CHAPERONE) && (bool)meshParams[IS_WORLD_CHAPERONE]))
            {
                m.renderQueue = 4000;
            }

            // Only the strength of each additional texture is applied here, and only when the
            // shader has the matching property. Reflection strength maps to _Metallic.
            if (additionalTexturesData != null)
            {
                foreach (EntityManager.AdditionalTextureType texType in additionalTexturesData.Keys)
                {
                    EntityManager.AdditionalTextureTransferData texTransferData = additionalTexturesData[texType];
                    if (texType == EntityManager.AdditionalTextureType.Normal)
                    {
                        if (m.HasProperty("_BumpScale"))
                        {
                            m.SetFloat("_BumpScale", texTransferData.textureStrength);
                        }
                    }
                    else if (texType == EntityManager.AdditionalTextureType.Occlusion)
                    {
                        if (m.HasProperty("_OcclusionStrength"))
                        {
                            m.SetFloat("_OcclusionStrength", texTransferData.textureStrength);
                        }
                    }
                    else if (texType == EntityManager.AdditionalTextureType.Parallax)
                    {
                        if (m.HasProperty("_Parallax"))
                        {
                            m.SetFloat("_Parallax", texTransferData.textureStrength);
                        }
                    }
                    else if (texType == EntityManager.AdditionalTextureType.Reflection)
                    {
                        if (m.HasProperty("_Metallic"))
                        {
                            m.SetFloat("_Metallic", texTransferData.textureStrength);
                        }
                    }
                }
            }

            // The renderer gets the opaque material as its shared material, and the same object is
            // cached below.
            mr.sharedMaterial = m;

            em.Materials.Add(materialKey, m);

            // Copies the finished opaque material, so the translucent version shares its colour,
            // emission and strengths. Mode 2 with these blend, depth-write and keyword settings is
            // the Standard shader's Fade mode, and queue 3000 is the transparent queue.
            Material m2x = new Material(m);
            m2x.SetFloat("_Mode", 2f);
            m2x.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m2x.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            m2x.SetInt("_ZWrite", 0);
            m2x.DisableKeyword("_ALPHATEST_ON");
            m2x.EnableKeyword("_ALPHABLEND_ON");
            m2x.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            m2x.renderQueue = 3000;

            em.TranslucentMaterials.Add(materialKey, m2x);
        }

        /// <summary>
        /// An empty hook for reveal materials. It is neither virtual nor overridable, so
        /// CreateMaterial always calls this version.
        /// </summary>
        public void UpdateEntitySpecificMaterial(Dictionary<string, object> meshParams, Material derivedSharedMaterial)
        {
        }
    }
}

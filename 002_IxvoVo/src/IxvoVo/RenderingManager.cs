/*
 * Holds the scene's rendering state in one component reached through a static Instance, and
 * applies it to lights, materials, post-processing volumes, camera effects, quality levels,
 * shadows and ambient light. Most setters take a string, parse it, store it and call a shared
 * refresh method only when the value changes, so colour grading, ambient lighting and shadows are
 * rebuilt from the stored fields. Switching between the two 3D styles toggles lights, reapplies
 * per-entity transparency, toggles vignette and bloom, and then recomputes ambient light, which
 * itself depends on the style. The static style setters go through Instance, which Awake assigns,
 * so they depend on Awake having run.
 */
using UnityEngine;
using BeautifyEffect;
using UnityEngine.Rendering.PostProcessing;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.PostProcessing;


namespace IxvoVo
{

	public class RenderingManager : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake; the static set3dStyle overloads call through it.
		/// </summary>
		public static RenderingManager Instance = null;

		public enum Styles3DEnum { CLASSIC, REVEAL };

		/// <summary>
		/// Read by updateAmbientLighting and restoreMaterial to choose between the style-specific
		/// ambient values and material keys.
		/// </summary>
		internal Styles3DEnum current3dStyle;

		/// <summary>
		/// Maps a finish name to the FX material name used in the classic style; filled once in
		/// Awake and read by getClassicMaterial.
		/// </summary>
		internal static Dictionary<string, string> classicFxFinishes = new Dictionary<string, string>();

		// Define the mapping for FX materials to their required second material
		internal static Dictionary<string, string> requiresSecondMaterial = new Dictionary<string, string>();

		/// <summary>
		/// Used by updateCameraFilterSettings as an exponent of 1.33 that scales the colour filter.
		/// </summary>
		float brightness;
		float contrast;
		float saturation;
		internal float floorReflectivity;
		private static bool doSharpen = false;

		private static string qualityLevelString = "Ultra";

		internal static string currentQualityLevel = null;
		internal static bool shadowsEnabled = true;

		internal bool userInside = true;
		/// <summary>
		/// Packed 24-bit RGB read with shifts of 16, 8 and 0; 0xffffff gives a colour filter of 1,
		/// 1, 1 before brightness scaling.
		/// </summary>
		int currentHDRTintIndex = 0xffffff;
		public bool showBoundingCubes = true;

		internal bool reflectionsEnabled = true;

		private const float DEFAULT_AMBIENT_LIGHTING = 0.2f;
		/// <summary>
		/// The last ambient level passed to updateAmbientLighting, kept so a style or
		/// inside/outside change can recompute lighting without a new value.
		/// </summary>
		private float ambientLighting = DEFAULT_AMBIENT_LIGHTING;

		/// <summary>
		/// Scales the stored ambient level in the REVEAL style, and is the extra intensity added
		/// when the user is outside with iceScapes enabled.
		/// </summary>
		private const float AMBIENT_FACTOR = 0.5f;

		internal EntityManager.BackgroundPaintType backgroundChoice;

		internal string performanceMode = "Custom";

		// MonoBehaviour Implementation


		void Awake()
		{
			// Because the finish tables are static, they are filled here, and only Awake fills
			// them.
			Instance = this;

			// Maps material names to FX material names
			classicFxFinishes.Add("ice_chrome", "ice_chrome");
			classicFxFinishes.Add("ice_matte_with_alpha", "ice_matte_with_alpha");
			classicFxFinishes.Add("ice_glass_v2", "ice_glass_v2");
			// Several finishes map to a separate classic variant, and both etched finishes share
			// one.
			classicFxFinishes.Add("ice_back_painted_glass", "ice_back_painted_glass_classic");
			classicFxFinishes.Add("ice_berman_glass", "ice_berman_glass");
			classicFxFinishes.Add("ice_frosted_glass_10", "ice_frosted_glass_10_classic");
			classicFxFinishes.Add("ice_frosted_glass_20", "ice_frosted_glass_20_classic");
			classicFxFinishes.Add("ice_frosted_glass_30", "ice_frosted_glass_30_classic");
			classicFxFinishes.Add("ice_frosted_glass_40", "ice_frosted_glass_40_classic");
			classicFxFinishes.Add("ice_frosted_glass_50", "ice_frosted_glass_50_classic");
			classicFxFinishes.Add("ice_frosted_glass_60", "ice_frosted_glass_60_classic");
			classicFxFinishes.Add("ice_frosted_glass_70", "ice_frosted_glass_70_classic");
			classicFxFinishes.Add("ice_frosted_glass_80", "ice_frosted_glass_80_classic");
			classicFxFinishes.Add("ice_frosted_glass_90", "ice_frosted_glass_90_classic");
			classicFxFinishes.Add("ice_frosted_glass_100", "ice_frosted_glass_100_classic");
			classicFxFinishes.Add("ice_frosted_glass_cloud", "ice_frosted_glass_cloud_classic");
			classicFxFinishes.Add("ice_frosted_glass_dew", "ice_frosted_glass_dew_classic");
			classicFxFinishes.Add("ice_frosted_glass_haze", "ice_frosted_glass_haze_classic");
			classicFxFinishes.Add("ice_frosted_glass_mist", "ice_frosted_glass_mist");
			classicFxFinishes.Add("ice_etched_glass", "ice_etched_glass_classic");
			classicFxFinishes.Add("ice_etched_skyline_glass", "ice_etched_glass_classic");
			classicFxFinishes.Add("ice_light", "ice_light_classic");
			classicFxFinishes.Add("ice_chaperone", "ice_chaperone");

			// Required second materials
			requiresSecondMaterial.Add("ice_etched_glass", "ice_frosted_glass_50_classic");
			// Each of these finishes pairs with a frosted glass material of a fixed opacity.
			requiresSecondMaterial.Add("ice_etched_skyline_glass", "ice_frosted_glass_50_classic");
			requiresSecondMaterial.Add("ice_frosted_glass_haze", "ice_frosted_glass_80_classic");
			requiresSecondMaterial.Add("ice_frosted_glass_cloud", "ice_frosted_glass_90_classic");
			requiresSecondMaterial.Add("ice_frosted_glass_dew", "ice_frosted_glass_40_classic");
		}

		void Start()
		{
		}

		void Update()
		{
		}

		/**
		 * Re-configure the ICEverse for a different 3d Style; for example from Revealing to Classic (pre-ICEverse).
		 * Several rendering values must be changed, and reflection probes must be turned on or off (via enable/disable).
		 * 
		 */
		internal static void set3dStyle(string value)
		{
			// Enum.Parse is case-sensitive here, so only the exact names CLASSIC or REVEAL are
			// accepted; any other string throws.
			set3dStyle((Styles3DEnum) Enum.Parse(typeof(Styles3DEnum), value));
		}

		internal static void set3dStyle(Styles3DEnum value)
		{
			Instance.set3DStyle(value);
		}

		/// <summary>
		/// Records the new style before applying it, and passes whether it differs so an unchanged
		/// style does no work.
		/// </summary>
		private void set3DStyle(Styles3DEnum newStyle)
		{
			bool changed = false;
			if (newStyle != current3dStyle)
			{
				changed = true;
			}
			current3dStyle = newStyle;
			// Always allows uniform lights on and always updates materials; other callers can use
			// set3dStyleInternal to turn either off.
			set3dStyleInternal(current3dStyle, changed, true, true);
		}

		/// <summary>
		/// Does nothing unless changed is true. Lights, materials, vignette, bloom and ambient
		/// light are all updated from newStyle, not from current3dStyle, so a caller can apply a
		/// style without storing it.
		/// </summary>
		internal void set3dStyleInternal(Styles3DEnum newStyle, bool changed, bool allowUniformOn, bool updateMaterials)
		{
			if (changed)
			{
				// set lights off unless LightUniform
				if (newStyle == Styles3DEnum.CLASSIC)
				{
					// The Lights collection is locked while iterating so other code holding the
					// same lock cannot change it mid-loop.
					lock (EntityManager.Instance.Lights)
					{
						foreach (EntityManager.IceLight val in EntityManager.Instance.Lights.Values)
						{
							// In CLASSIC, non-uniform lights go off; uniform lights follow
							// allowUniformOn except on WMR clients, where they are left as they
							// are.
							if (!val.isUniform)
							{
								val.light.enabled = false;
							}
							else if (val.isUniform && ClientChooser.GetClientType() != ClientChooser.ClientType.WMR)
							{ // WMR style uses smart lights now
								val.light.enabled = allowUniformOn;
							}
						}
					}
				}
				else if (newStyle == Styles3DEnum.REVEAL)
				{
					lock (EntityManager.Instance.Lights)
					{
						foreach (EntityManager.IceLight val in EntityManager.Instance.Lights.Values)
						{
							// REVEAL inverts this: every non-uniform light is on and every uniform
							// light is off.
							if (!val.isUniform)
							{
								val.light.enabled = true;
							}
							else
							{
								val.light.enabled = false;
							}
						}
					}
				}

				if (updateMaterials)
				{
					// change all materials
					lock (EntityManager.Instance.Entities)
					{
						// Entities is locked for the whole loop and Layers for each entity, so the
						// lock order is Entities then Layers.
						foreach (EntityComponent @val in EntityManager.Instance.Entities.Values)
						{
							lock (EntityManager.Instance.Layers)
							{
								// An entity with no layer ID or an unknown layer gets its opaque
								// materials and skips the transparency update.
								if (@val.LayerID == null || !EntityManager.Instance.Layers.ContainsKey(@val.LayerID))
								{
									MeshUtilities.SwitchToOpaqueMaterials(@val.gameObject);
									continue;
								}
								IceLayer layer = EntityManager.Instance.Layers[@val.LayerID];
								@val.UpdateTransparency(layer.LayerID, layer.Transparency);
							}
						}
					}
					// Floor materials are refreshed after all entities, still only when
					// updateMaterials is true.
					EntityManager.Instance.updateAllFloorMaterialsForRevealStatus();
				}

				if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
				{
					
					// Vignette is only switched for the NORMAL_3D client type; a profile without
					// the setting is left alone.
					var vignettePostProcess = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<Vignette>();
					if (vignettePostProcess != null)
					{
						if (newStyle == Styles3DEnum.CLASSIC)
						{
							vignettePostProcess.enabled.Override(false);
						}
						else if (newStyle == Styles3DEnum.REVEAL)
						{
							vignettePostProcess.enabled.Override(true);
						}
					}
				}

				// Bloom is switched for windowed clients and standard VR.
				if (ClientChooser.isWindowedClient() || (ClientChooser.isStandardVR()))
				{
					var bloomPostProcess = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<Bloom>();
					if (bloomPostProcess != null)
					{
						if (newStyle == Styles3DEnum.CLASSIC)
						{
							bloomPostProcess.enabled.Override(false);
						}
						else if (newStyle == Styles3DEnum.REVEAL)
						{
							bloomPostProcess.enabled.Override(true);
						}
					}
				}

				// Ambient values differ by style, so they are recomputed with the stored level
				// after every style change.
				updateAmbientLighting(ambientLighting);
			}
		}
		/**
		 * Identifies if a user is inside and turns on/off ambient lighting accordingly
		 */
		internal void setUserInside(bool value)
		{
			// Only a change triggers a refresh, since inside/outside alters ambient intensity,
			// ambient mode and the sky light root.
			if (value != userInside)
			{
				userInside = value;
				updateAmbientLighting();
			}
		}

		// convert the UI name into the new physically based Material name
		internal void getClassicMaterial(string material, long textureId, string albedoString, ref string classicMaterial)
		{
			// Names not in the table fall back to ice_matte. For example ice_etched_skyline_glass
			// yields ice_etched_glass_classic, and an unknown name yields ice_matte.
			if (classicFxFinishes.ContainsKey(material))
			{
				material = classicFxFinishes[material];
			}
			else
			{
				// default for classic 3D style
				material = "ice_matte";
			}

			classicMaterial = material;
		}

		/// <summary>
		/// Editor setting for filter settings
		/// </summary>
		private void updateCameraFilterSettings()
		{
			// Colour grading is only written while the normal volume is active; with any other
			// volume this method changes nothing.
			if (ClientChooser.PPVolumeChooser.currentVolume == ClientChooser.PPVolumeChooser.normalVolume)
			{
				var colorGradingPostProcess = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<ColorGrading>();
				colorGradingPostProcess.enabled.Override(true);
				// Brightness is an exponent: 0 gives a factor of 1, 1 gives 1.33 and -1 gives
				// about 0.75.
				float bright = (float) System.Math.Pow(1.33, brightness);
				// Each channel is its byte over 255 times the factor; with the default tint and
				// brightness 1 the filter is 1.33 on every channel.
				colorGradingPostProcess.colorFilter.Override(new Color(((currentHDRTintIndex >> 16) & 0xff) / 255.0f * bright, ((currentHDRTintIndex >> 8) & 0xff) / 255.0f * bright, ((currentHDRTintIndex >> 0) & 0xff) / 255.0f * bright));
				colorGradingPostProcess.contrast.Override(contrast);
				colorGradingPostProcess.saturation.Override(saturation);
				// Cameras that also carry a PostProcessingBehaviour get its colour grading enabled
				// as well.
				var cameras = ClientChooser.getMainCameras();
				foreach (var cam in cameras)
				{
					UnityEngine.PostProcessing.PostProcessingBehaviour pp = cam.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>();
					if (pp != null)
					{
						pp.profile.colorGrading.enabled = true;
					}
				}
			}
		}

		internal void setHDRTint(string value)
		{
			// The value is a decimal integer holding a packed colour; "16711680" is 0xFF0000,
			// giving a filter of 1, 0, 0 times the brightness factor.
			int intValue = int.Parse(value);
			if (currentHDRTintIndex != intValue)
			{
				currentHDRTintIndex = intValue;
				updateCameraFilterSettings();
			}
		}

		// qualityLevel values from the renderingmanager platform xml
		internal static void setQualityLevel(string value)
		{
			// With intelWarning set, a High request on a windowed client drops to Medium, and any
			// request on an HMD drops to Low.
			if (ClientChooser.intelWarning && (ClientChooser.isWindowedClient() && value.Equals("High")))
			{
				value = "Medium";
			}
			else if (ClientChooser.intelWarning && ClientChooser.isHMD(false))
			{
				value = "Low";
			}
			// The adjusted UI value (Low, Medium or High) is stored, and updateShadows and
			// setReflectionsEnabled test it for Low.
			currentQualityLevel = value;
			if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
			{
				int currentLevel = QualitySettings.GetQualityLevel();
				string newLevelString = "";
				// On the NORMAL_3D client the UI levels are shifted up: Medium selects the quality
				// level named High and High selects Ultra.
				if (value.Equals("Low"))
				{
					newLevelString = "Low";
				}
				else if (value.Equals("Medium"))
				{
					newLevelString = "High";
				}
				else if (value.Equals("High"))
				{
					newLevelString = "Ultra";
				}
				setQualityLevelFromString(currentLevel, newLevelString);
				qualityLevelString = newLevelString;
				// Only this branch records qualityLevelString and refreshes the Beautify
				// component.
				UpdateBeautifyEffect ();
			}
			else if (ClientChooser.isMobileHMD())
			{
				int currentLevel = QualitySettings.GetQualityLevel();
				string newLevelString = "";
				if (value.Equals("Low"))
				{
					newLevelString = "android low";
				}
				else if (value.Equals("Medium"))
				{
					newLevelString = "android medium";
				}
				else if (value.Equals("High"))
				{
					newLevelString = "android high";
				}
				setQualityLevelFromString(currentLevel, newLevelString);
			}
			else if (ClientChooser.isHMD(false))
			{
				int currentLevel = QualitySettings.GetQualityLevel();
				string newLevelString = "";
				if (value.Equals("Low"))
				{
					newLevelString = "Very Low";
				}
				else if (value.Equals("Medium"))
				{
					newLevelString = "Medium";
				}
				else if (value.Equals("High"))
				{
					newLevelString = "Very High";
				}
				setQualityLevelFromString(currentLevel, newLevelString);
			}
			else if (ClientChooser.isWindowedARClient())
			{
				int currentLevel = QualitySettings.GetQualityLevel();
				string newLevelString = "";
				if (value.Equals("Low"))
				{
					newLevelString = "ios Simple";
				}
				else if (value.Equals("Medium"))
				{
					newLevelString = "ios Good";
				}
				else if (value.Equals("High"))
				{
					newLevelString = "ios Beautiful";
				}
				setQualityLevelFromString(currentLevel, newLevelString);
			}
			// Shadows are re-applied after every quality change, since setting a quality level can
			// replace shadow settings.
			updateShadows();
		}

		/// <summary>
		/// Looks up the level by name. If it is already the current level nothing happens, and if
		/// no name matches nothing happens either; otherwise the level is set with expensive
		/// changes applied.
		/// </summary>
		private static void setQualityLevelFromString(int currentLevel, string newLevelString)
		{
			for (int i = 0; i < QualitySettings.names.Length; i++)
			{
				if (QualitySettings.names[i].Equals(newLevelString))
				{
					if (i == currentLevel)
					{
						break;
					}
					QualitySettings.SetQualityLevel(i, true);
					return;
				}
			}
		}

		/// <summary>
		/// Beautify stays enabled only when sharpening is requested; SetCameraFilter calls this to
		/// turn it back off when no Beautify filter is selected.
		/// </summary>
		internal static void UpdateBeautifyEffect()
		{
			Beautify _beautify = ClientChooser.getMainCamera().GetComponent<Beautify>();
			if (_beautify != null)
			{
				_beautify.enabled = doSharpen;
			}
		}

		internal void setReflectionsEnabled(bool enabled)
		{
			// With intelWarning set, reflections are always forced off regardless of the request.
			if (ClientChooser.intelWarning)
			{ 
				enabled = false;
			}
			if (enabled != reflectionsEnabled)
			{
				reflectionsEnabled = enabled;
				// Screen-space reflections are only toggled on a windowed client, and only when
				// the value actually changes.
				if (ClientChooser.isWindowedClient())
				{
					var ssr = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<ScreenSpaceReflections>();
					if (ssr != null)
					{
						ssr.enabled.Override(enabled);
					}
				}
			}
			// The reflection probe root is set on every call, even when the value is unchanged.
			// Probes are refreshed only when enabled and the stored quality level is set and not
			// Low.
			if (!Settings.connectDirectlyToICE)
			{
				EntityManager.Instance.getIceRPRootObject().SetActive(enabled);
				if ((enabled) && !Settings.connectDirectlyToICE && currentQualityLevel != null && !currentQualityLevel.Equals("Low"))
				{
					EntityManager.Instance.refreshAllReflectionProbes();
				}
			}
		}

		internal void turnOffAmbientLighting()
		{
			// Flat black ambient removes all ambient contribution; backdrop lights are then
			// refreshed to match.
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
			RenderSettings.ambientLight = Color.black;
			SunPosition.Instance.updateBackdropLights();
		}

		/** 
		 * Turns on/off the ambient lighting that is taken from either the Omni Light settings or the Overhead Lamp Lighting
		 * level changes depending on whether the user is inside or out and whether iceScapes is being used.  Ambient Lighting
		 * will turn off when the user is inside and iceScapes is actively controlling the lights.
		 */
		internal void updateAmbientLighting()
		{
			updateAmbientLighting(ambientLighting);
		}

		/// <summary>
		/// Stores the level first so later calls without an argument reuse it. With the default 0.2
		/// in REVEAL, the colour is white times 0.1 and the intensity is 0.1, or 0.6 when the user
		/// is outside with iceScapes enabled.
		/// </summary>
		internal void updateAmbientLighting(float ambient)
		{
			ambientLighting = ambient;
			if (Instance.current3dStyle == Styles3DEnum.REVEAL)
			{
				RenderSettings.ambientLight = Color.white * ambientLighting * AMBIENT_FACTOR;
				float sunIntensity = ambientLighting * AMBIENT_FACTOR;
				float backgroundIntensity = AMBIENT_FACTOR;
				int isOutside = ((EntityManager.Instance.iceScapesEnabled && !userInside) ? 1 : 0);
				RenderSettings.ambientIntensity = sunIntensity + backgroundIntensity * isOutside;
			}
			else
			{
				// CLASSIC ignores the stored level and uses the fixed 0.2, giving an intensity of
				// 0.2 or 0.7.
				RenderSettings.ambientLight = Color.white * DEFAULT_AMBIENT_LIGHTING;
				float sunIntensity = DEFAULT_AMBIENT_LIGHTING;
				float backgroundIntensity = AMBIENT_FACTOR;
				int isOutside = ((EntityManager.Instance.iceScapesEnabled && !userInside) ? 1 : 0);
				RenderSettings.ambientIntensity = sunIntensity + backgroundIntensity * isOutside;
			}

			if (SunPosition.Instance.SkyLightChildrenRoot != null)
			{
				if (EntityManager.Instance.iceScapesEnabled)
				{
					// The sky light children stay active with iceScapes unless the user is outside
					// with the SUN_SKY background; without iceScapes they are off.
					if (userInside || (!userInside && backgroundChoice != EntityManager.BackgroundPaintType.SUN_SKY))
					{
						SunPosition.Instance.SkyLightChildrenRoot.SetActive(true);
					}
					else
					{
						SunPosition.Instance.SkyLightChildrenRoot.SetActive(false);
					}
				}
				else
				{
					SunPosition.Instance.SkyLightChildrenRoot.SetActive(false);
				}
			}
			if (EntityManager.Instance.iceScapesEnabled)
			{
				// Skybox ambient is used only inside with a non-SUN_SKY background; otherwise
				// ambient is flat. Without iceScapes the mode is not changed here.
				if (userInside && backgroundChoice != EntityManager.BackgroundPaintType.SUN_SKY)
				{
					RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
				}
				else
				{
					RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
				}
			}

			SunPosition.Instance.updateBackdropLights();
		}


		/// <summary>
		/// Returns early if the renderer has no MeshComponent. The key comes from
		/// classicMaterialKey in CLASSIC and from materialKey in REVEAL.
		/// </summary>
		internal void restoreMaterial(Renderer renderer)
		{
			string materialKey = "";
			MeshComponent mc = null;
			if (Instance.current3dStyle == Styles3DEnum.CLASSIC)
			{
				mc = renderer.GetComponent<MeshComponent>();
				if (mc != null)
				{
					materialKey = mc.classicMaterialKey;
				}
			}
			else if (Instance.current3dStyle == Styles3DEnum.REVEAL)
			{
				mc = renderer.GetComponent<MeshComponent>();
				if (mc != null)
				{
					materialKey = mc.materialKey;
				}
			}

			if(mc == null)
			{
				return;
			}

			// Only the NORMAL_3D client adds a second material, and only when SecondMaterials
			// holds the key; every other client gets one material.
			if (ClientChooser.GetClientType() != ClientChooser.ClientType.NORMAL_3D)
			{	// only the windowed client uses second materials, for example ice_frosted_glass
				renderer.sharedMaterials = new Material[] { EntityManager.Instance.Materials[materialKey] };
			}
			else
			{
				// Check if the material requires a second material
				if (EntityManager.Instance.SecondMaterials.ContainsKey(materialKey))
				{
					renderer.sharedMaterials = new Material[] { EntityManager.Instance.Materials[materialKey], EntityManager.Instance.SecondMaterials[materialKey] };
				}
				else
				{
					renderer.sharedMaterials = new Material[] { EntityManager.Instance.Materials[materialKey] };
				}
			}

			if (renderer.sharedMaterial.HasProperty("_Mode"))
			{
				var mode = renderer.sharedMaterial.GetFloat("_Mode");
				// For _Mode 2 or 3, shadow casting is turned off when the mesh parameters say not
				// to cast shadows, or when the colour alpha is below 0.66. This method never turns
				// shadow casting on.
				if (mode == 2 || mode == 3)
				{
					if (mc != null && mc.meshParams.ContainsKey(MeshConstants.CAST_SHADOWS) && (bool)mc.meshParams[MeshConstants.CAST_SHADOWS] == false)
					{
						renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
						return;
					}
					if (renderer.sharedMaterial.HasProperty("_Color") && renderer.sharedMaterial.GetColor("_Color").a < 0.66f && (mode == 2 || mode == 3))
					{
						renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					}					
				}
			}
		}
		/**
		 * The brightness of the scene.
		 */
		internal void setBrightness(string value)
		{
			// Each of these setters refreshes colour grading only when the parsed value differs
			// from the stored one.
			float floatValue = float.Parse(value);
			if (brightness != floatValue)
			{
				brightness = floatValue;
				updateCameraFilterSettings();
			}
		}
		/*
		 * Changes the saturation that colors have in the scene.
		 */
		internal void setSaturation(string value)
		{
			float floatValue = float.Parse(value);
			if (saturation != floatValue)
			{
				saturation = floatValue;
				updateCameraFilterSettings();
			}
		}
		/** 
		 * Changes the value of contrast in the scene.  
		 */
		internal void setContrast(string value)
		{
			float floatValue = float.Parse(value);
			if (contrast != floatValue)
			{
				contrast = floatValue;
				updateCameraFilterSettings();
			}
		}
		/*
		 * Changes the camera filtering in different ways to light up the scene for different lighting styles.
		 */
		internal void SetCameraFilter(string value)
		{
			// Filters apply only to windowed clients with a main camera; a null value also does
			// nothing.
			if (!ClientChooser.isWindowedClient ())
			{
				return;
			}
			var go = ClientChooser.getMainCamera();
			if (value == null || go == null)
			{
				return;
			}

			JiffycrewPPLine jcpp_line = go.GetComponent<JiffycrewPPLine> ();
			if (jcpp_line != null)
			{
				// The outline component is on only for the Outline filter and off for every other
				// value.
				jcpp_line.enabled = value.Equals("Outline");
			}

			Beautify _beautify = go.GetComponent<Beautify>();
			if (_beautify != null)
			{
				// The Flares filter drives anamorphicFlares, and Auto Depth Of Field turns on both
				// depth of field and autofocus.
				bool depthOfField = (value.Equals("Flares"));
				bool autoDOF = (value.Equals("Auto Depth Of Field"));
				bool bloom = (value.Equals("Bloom"));
				bool nightVision = (value.Equals("Night Vision"));
				bool thermalVision = (value.Equals("Thermal Vision"));

				bool stillEnabled = (depthOfField || autoDOF || bloom || nightVision || thermalVision);
				// A disabled Beautify is enabled if one of its filters is chosen. An enabled one
				// with no filter chosen falls back to the sharpen setting through
				// UpdateBeautifyEffect, so sharpening keeps it on.
				if (!_beautify.enabled)
				{
					_beautify.enabled = stillEnabled;
				}
				else if (stillEnabled == false)
				{
					RenderingManager.UpdateBeautifyEffect();
				}
				_beautify.depthOfField = autoDOF;
				_beautify.depthOfFieldAutofocus = autoDOF;
				_beautify.anamorphicFlares = depthOfField;
				_beautify.bloom = bloom;
				_beautify.nightVision = nightVision;
				_beautify.thermalVision = thermalVision;
			}

			// non-Beautify effects
			if (Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
			{
				bool tvVision = value.Equals("Old TV");
				bool pixelate = value.Equals("Mosaic");
				bool lowResolution = value.Equals("Pixels");
				bool radarVision = value.Equals("Edge Detection");
				if (tvVision)
				{
					ClientChooser.PPVolumeChooser.activate(ClientChooser.PPVolumeChooser.oldTVVolume);
				}
				else if (pixelate)
				{
					ClientChooser.PPVolumeChooser.activate(ClientChooser.PPVolumeChooser.mosaicVolume);
				}
				else if (lowResolution)
				{
					ClientChooser.PPVolumeChooser.activate(ClientChooser.PPVolumeChooser.pixelizedVolume);
				}
				else if (radarVision)
				{
					ClientChooser.PPVolumeChooser.activate(ClientChooser.PPVolumeChooser.edgeDetectionVolume);
				}
				else
				{
					PostProcessVolume standardVolume = null;

					if (ClientChooser.isStandardVR() || ClientChooser.isMobileHMD())
					{
						standardVolume = ClientChooser.PPVolumeChooser.vrVolume;
					}
					else
					{
						standardVolume = ClientChooser.PPVolumeChooser.normalVolume;
					}
					ClientChooser.PPVolumeChooser.activate(standardVolume);
					// Colour grading is reapplied after returning to a standard volume; it only
					// takes effect when that volume is the normal one.
					updateCameraFilterSettings();
				}
			}

			// Temp fix to force CTAA
			CTAA_PC antialiasing_pc = go.GetComponent < CTAA_PC > ();
			if (antialiasing_pc != null)
			{
				// Disabling and re-enabling the anti-aliasing component runs its disable and
				// enable handlers again after the effects change.
				antialiasing_pc.enabled = false;
				antialiasing_pc.enabled = true;
			}
		}

		/// <summary>
		/// Sharpen is a Beautify effect so we need to check if beautify call is enabled or not.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		internal static void SetSharpen(string value)
		{
			// Any string other than exactly "false" enables sharpening, so "False" or "0" turns it
			// on.
			doSharpen = !value.Equals("false");
			UpdateBeautifyEffect();
		}

		/*
		 * Adjusts the shadows manually; 
		 */
		internal static void updateShadows()
		{
			// When connecting directly to ICE on a windowed client, shadows are off when disabled,
			// hard only at Low and fully on otherwise.
			if (Settings.connectDirectlyToICE && ClientChooser.isWindowedClient())
			{
				if (shadowsEnabled == false)
				{
					QualitySettings.shadows = ShadowQuality.Disable;
				}
				else
				{
					if ((currentQualityLevel != null) && (currentQualityLevel.Equals("Low")))
					{
						QualitySettings.shadows = ShadowQuality.HardOnly;
					}
					else
					{
						QualitySettings.shadows = ShadowQuality.All;
					}
				}	
			}
			else
			{
				// Elsewhere only Low is handled: hard shadows with iceScapes, or the current
				// quality level re-applied, which restores that level's own shadow setting.
				if ((currentQualityLevel != null) && (currentQualityLevel.Equals("Low")))
				{
					if (EntityManager.Instance.iceScapesEnabled)
					{
						QualitySettings.shadows = ShadowQuality.HardOnly;
					}
					else
					{
						QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel());
					}
				}
			}
		}

		/**
		 * Turns the shadows on or off and updates the shadow settings.
		 */
		internal static void setShadowsOn(bool enable)
		{
			// Stores the flag for updateShadows, which only reads it on the direct-connection
			// windowed path.
			shadowsEnabled = enable;
			updateShadows();
		}

	}

}

/*
 * Drives a performance-suggestions overlay and its preset panel. Show picks one of two preset
 * panels depending on Settings.connectDirectlyToICE, lays it out, writes the prompt chosen by the
 * static performanceTextType, and marks each suggestion whose setting is already in its cheaper
 * state. Each suggestion handler either sends a menu command through ConnectionManager's
 * ExecuteMenuCommandInvoker or changes local rendering state, then calls Hide, which clears
 * performanceTextType and resets the FPS counts. Preset changes are sent as commands in direct
 * mode and applied locally otherwise, and the highlight is refreshed through PerformancePresetsUI.
 * PerformancePresetsUI also owns the throttled, colour-coded FPS readout used by both classes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoVo;
using UnigineApp.Messaging.Command.Invoker;
using ZENBEVIO;
using ZENBEVIO.UI;

namespace IxvoVo
{
	/// <summary>
	/// Holds the suggestion check marks and the two preset panels; which panel is live depends on
	/// Settings.connectDirectlyToICE, so every open, close and highlight call goes through
	/// getPresetPerformancePanel.
	/// </summary>
	public class PerformanceOptionsUI : MonoBehaviour
	{
		/// <summary>
		/// Preset names compared against RenderingManager.Instance.performanceMode;
		/// PerformancePresetsUI.updatePresetModeHighlight compares against the same text as
		/// literals, so renaming a constant here means changing those literals too.
		/// </summary>
		internal const String PRESET_CUSTOM = "Custom";
		internal const String PRESET_PERFORMANCE = "Performance";
		internal const String PRESET_BALANCED = "Balanced";
		internal const String PRESET_VISUALS = "Visuals";

		/// <summary>
		/// Chooses the prompt Show writes; any value other than DoNotShowText also makes Show
		/// respect everDismissed and keeps HideIfClosed from hiding the overlay.
		/// </summary>
		public enum PerformanceOptimizationsTextType
		{
			DoNotShowText = 0,
			ShowIncreasePerformance = 1,
			ShowIncreaseVisuals = 2,
		}

		public PerformancePresetsUI PresetPerformanceOptionsPanel;
		public PerformancePresetsUI PresetPerformanceOptionsPanelForIxvoVo;

		public RectTransform PlacementTransform;
		public GameObject PerformanceOptionsPanel;
		public Text zenbevioFPSText;
		public GameObject zenbevioPoorPerformanceText;
		public Text ixvoVoInfoText;
		public GameObject SuggestionsBackground;
		public GameObject SuggestionsButton;
		public GameObject zenbevioCloseButton;
		public GameObject zenbevioEditSettingsButton;
		public GameObject ResolutionCheck;
		public GameObject Resolution1080Check;
		public GameObject Resolution720Check;
		public GameObject QualityCheck;
		public GameObject QualityMediumCheck;
		public GameObject QualityLowCheck;
		public GameObject AutoLightsCheck;
		public GameObject ViewDistanceCheck;
		public GameObject ClassicCheck;
		public GameObject InteractivityCheck;
		public GameObject ReflectionsCheck;
		public GameObject ICEscapesCheck;
		public GameObject FavorReflectionsCheck;
		public GameObject SpacingCheck;
		/// <summary>
		/// Mirrors the panel's DontShowAgainToggle: OpenPanel copies it into the toggle,
		/// ToggleDontShowAgainToggle flips it, DismissPerformanceOptions sets it and
		/// ClearDismissalOfPerformanceOptions clears it.
		/// </summary>
		internal bool everDismissed = false;
		/// <summary>
		/// Static, so it is shared by every instance; Hide resets it to DoNotShowText after each
		/// showing.
		/// </summary>
		internal static PerformanceOptimizationsTextType performanceTextType = PerformanceOptimizationsTextType.DoNotShowText;

		/// <summary>
		/// Shows the preset panel for the current mode and copies everDismissed into its toggle so
		/// the toggle matches the flag each time the panel opens.
		/// </summary>
		private void OpenPanel()
		{
			var panel = getPresetPerformancePanel();
			panel.gameObject.SetActive(true);
			panel.DontShowAgainToggle.isOn = everDismissed;
		}

		private void ClosePanel()
		{
			var panel = getPresetPerformancePanel();
			panel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns early in direct mode until connected, and when a prompt type is set but prompts
		/// were dismissed; an open with DoNotShowText ignores the dismissal.
		/// </summary>
		public void Show()
		{
			if ((Settings.connectDirectlyToICE) && (ConnectionManager.Instance.State != ConnectionState.CONNECTED))
				return;
			if ((performanceTextType != PerformanceOptimizationsTextType.DoNotShowText) && everDismissed)
				return;

			// On first activation every sub-panel is hidden first, so only the panel that
			// OpenPanel then picks is visible.
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
				PresetPerformanceOptionsPanel.gameObject.SetActive(false);
				PresetPerformanceOptionsPanelForIxvoVo.gameObject.SetActive(false);
				PerformanceOptionsPanel.SetActive(false);
				zenbevioPoorPerformanceText.SetActive(false);
				if (ClientChooser.isHMD())
					HMDUIManager.Instance.resetMenuLocation();
			}

			// True only in direct mode on an HMD, the one case where the edit-settings button is
			// hidden.
			bool isVrAndIcreality = Settings.connectDirectlyToICE && ClientChooser.isHMD();

			OpenPanel();

			// Outside direct mode the suggestion controls are hidden and the preset panel is
			// repositioned instead.
			if (!Settings.connectDirectlyToICE)
			{
				SuggestionsBackground.SetActive(false);
				SuggestionsButton.SetActive(false);
				zenbevioCloseButton.SetActive(false);
				zenbevioPoorPerformanceText.SetActive(false);
				var width = (PresetPerformanceOptionsPanelForIxvoVo.GetComponent<RectTransform>()).GetComponent<RectTransform>();

				if (ClientChooser.isWindowedClient())
				{
					// Centers horizontally by insetting from the right edge by half the leftover
					// width: a 1920-wide screen and a 600-wide panel give an inset of 660.
					float xFromEdge = (Screen.width - width.rect.width)/2;
					width.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, xFromEdge, width.rect.width);
				}
				else if (ClientChooser.isHMD())
					width.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, -100, width.rect.height);
			} else if (isVrAndIcreality && (zenbevioEditSettingsButton != null))
				zenbevioEditSettingsButton.SetActive(false);

			// In direct mode the panel is placed 100 down from the top to leave room for the
			// prompt text, or 30 down when no prompt is shown.
			if (Settings.connectDirectlyToICE)
			{
				var height = PresetPerformanceOptionsPanel.GetComponent<RectTransform>();

				if ((performanceTextType == PerformanceOptimizationsTextType.ShowIncreasePerformance) || (performanceTextType == PerformanceOptimizationsTextType.ShowIncreaseVisuals))
				{
					if (performanceTextType == PerformanceOptimizationsTextType.ShowIncreasePerformance)
						zenbevioPoorPerformanceText.GetComponentInChildren<Text>().text = "Your computer is experiencing poor performance.\nTry switching the preset, or customizing the performance settings.";
					else if (performanceTextType == PerformanceOptimizationsTextType.ShowIncreaseVisuals)
						zenbevioPoorPerformanceText.GetComponentInChildren<Text>().text = "Your computer is performing well.\nYou could try \"Better Visuals\" to improve the visual quality, or customize the settings.";
					
					zenbevioPoorPerformanceText.SetActive(true);
					height.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 100, height.rect.height);
				}
				else
				{
					zenbevioPoorPerformanceText.SetActive(false);
					height.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 30, height.rect.height);
				}
			}
			else
			{
				// Outside direct mode the prompt goes to ixvoVoInfoText instead of
				// zenbevioPoorPerformanceText.
				if (performanceTextType == PerformanceOptimizationsTextType.DoNotShowText)
					ixvoVoInfoText.text = "Select a preset.";
				else if (performanceTextType == PerformanceOptimizationsTextType.ShowIncreasePerformance)
					ixvoVoInfoText.text = "Your device is performing poorly.  Select a preset.";
				else if (performanceTextType == PerformanceOptimizationsTextType.ShowIncreaseVisuals)
					ixvoVoInfoText.text = "Your device is performing well now.  Would you like to try the \"Better Visuals\" preset?";
			}

			// All marks are cleared and recomputed on every Show. A mark means the setting is
			// already in its cheaper state, and each click handler guarded by that mark does
			// nothing while it is shown.
			ResolutionCheck.SetActive(false);
			Resolution1080Check.SetActive(false);
			Resolution720Check.SetActive(false);
			QualityCheck.SetActive(false);
			QualityMediumCheck.SetActive(false);
			QualityLowCheck.SetActive(false);
			AutoLightsCheck.SetActive(false);
			ViewDistanceCheck.SetActive(false);
			ClassicCheck.SetActive(false);
			InteractivityCheck.SetActive(false);
			ReflectionsCheck.SetActive(false);
			ICEscapesCheck.SetActive(false);
			FavorReflectionsCheck.SetActive(false);
			SpacingCheck.SetActive(false);

			// A screen at most 1280 by 720 marks the 720, 1080 and general resolution marks; one
			// at 1920 by 1080 marks only 1080. Height comes from
			// ClientChooser.getScreenHeightWithoutUI, not Screen.height.
			if ((Screen.width <= 1280) && (ClientChooser.getScreenHeightWithoutUI() <= 720))
			{
				Resolution720Check.SetActive(true);
				ResolutionCheck.SetActive(true);
			}

			if ((Screen.width <= 1920) && (ClientChooser.getScreenHeightWithoutUI() <= 1080))
			{
				Resolution1080Check.SetActive(true);
			}

			// Medium and High are treated the same.
			var qualityLevel = QualitySettings.GetQualityLevel ();
			// The active quality level's name is compared case-insensitively: "low" marks the Low
			// and general quality marks, "high" marks only the Medium mark, and any other name
			// marks neither.
			if (QualitySettings.names[qualityLevel].ToLower() == "low")
			{
				QualityLowCheck.SetActive(true);
				QualityCheck.SetActive(true);
			}
			if (QualitySettings.names [qualityLevel].ToLower().Equals("high"))
			{
				QualityMediumCheck.SetActive (true);
			}

			// Marked when scapes are off, not allowed from ICE, or, outside direct mode, not
			// allowed for IxvoVo.
			if (!EntityManager.Instance.iceScapesEnabled || !EntityManager.Instance.iceScapesAllowedFromIce || (!Settings.connectDirectlyToICE && !EntityManager.Instance.iceScapesAllowedForIxvoVo))
			{
				ICEscapesCheck.SetActive(true);
			}

			if (EntityManager.Instance.favorReflections)
				FavorReflectionsCheck.SetActive(true);

			// ViewDistanceClicked is not guarded by this mark; it branches on
			// ClientChooser.Maltese directly.
			if (ClientChooser.Maltese)
				ViewDistanceCheck.SetActive(true);

			if (RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.CLASSIC)
				ClassicCheck.SetActive(true);

			// Classic style marks both light suggestions; otherwise auto-lights is marked when
			// GridLights is empty and spacing when it holds fewer than 25 entries, so 10 lights
			// mark spacing but not auto-lights.
			if ((RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.CLASSIC)
				|| (EntityManager.Instance.GridLights.Count == 0))
				AutoLightsCheck.SetActive(true);
			
			if ((RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.CLASSIC)
				|| (EntityManager.Instance.GridLights.Count < 25))
				SpacingCheck.SetActive(true);

			if (!Settings.AllowInteractivity)
				InteractivityCheck.SetActive(true);

			if (!RenderingManager.Instance.reflectionsEnabled)
				ReflectionsCheck.SetActive(true);

			// Laser visibility is refreshed after showing on an HMD, and Hide does the same after
			// hiding.
			if (ClientChooser.isHMD())
				HMDUIManager.Instance.setLaserVisibility();
		}

		/// <summary>
		/// Returns PresetPerformanceOptionsPanel in direct mode and
		/// PresetPerformanceOptionsPanelForIxvoVo otherwise.
		/// </summary>
		private PerformancePresetsUI getPresetPerformancePanel()
		{
			if (Settings.connectDirectlyToICE)
				return PresetPerformanceOptionsPanel;
			else
				return PresetPerformanceOptionsPanelForIxvoVo;
		}

		/// <summary>
		/// Hides the whole overlay only once the preset panel has been closed and no prompt is
		/// being shown.
		/// </summary>
		internal void HideIfClosed()
		{
			if (performanceTextType != PerformanceOptimizationsTextType.DoNotShowText) // Allow Better Visuals to stay open without it getting messy
				return;
			var panel = getPresetPerformancePanel();
			if (!panel.gameObject.activeSelf)
			{
				Hide();
			}
		}

		/// <summary>
		/// Besides deactivating, resets the shared prompt type to DoNotShowText and resets
		/// SceneAnalyzer's FPS counts.
		/// </summary>
		public void Hide()
		{
			gameObject.SetActive(false);
			ClosePanel();
			PerformanceOptionsUI.performanceTextType = PerformanceOptimizationsTextType.DoNotShowText;
			SceneAnalyzer.Instance.resetFPSCounts();
			if (ClientChooser.isHMD())
				HMDUIManager.Instance.setLaserVisibility();
		}

		public void TogglePerformanceOptionsClicked()
		{
			var panel = getPresetPerformancePanel();
			if (!panel.gameObject.activeSelf)
				OpenPanel();
			else
				ClosePanel();
		}

		public void ToggleDontShowAgainToggle()
		{
			everDismissed = !everDismissed;
		}

		public void DismissPerformanceOptions()
		{
			everDismissed = true;
			Hide();
		}

		public void ClearDismissalOfPerformanceOptions()
		{
			everDismissed = false;
		}

		/// <summary>
		/// Guarded handlers like this one do nothing, not even hide, while their mark is shown; the
		/// window size changes only on a windowed client, but the overlay hides on every client.
		/// </summary>
		public void Resolution1080pClicked()
		{
			if (!Resolution1080Check.activeSelf)
			{
				if (ClientChooser.isWindowedClient())
				{
					ApplicationStateManager.Instance.SetWindowSize(ApplicationStateManager.WindowSize.HD1080);
				}
				Hide();
			}
		}

		public void Resolution720pClicked()
		{
			if (!Resolution720Check.activeSelf)
			{
				if (ClientChooser.isWindowedClient())
				{
					ApplicationStateManager.Instance.SetWindowSize(ApplicationStateManager.WindowSize.HD720);
				}
				Hide();
			}
		}

		/// <summary>
		/// Sets the quality locally and also sends the matching command when an
		/// ExecuteMenuCommandInvoker is registered; without one only the local change happens, and
		/// the overlay hides either way.
		/// </summary>
		public void QualityMediumClicked()
		{
			if (!QualityMediumCheck.activeSelf)
			{
				RenderingManager.setQualityLevel("Medium");
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null) {
					executeMenuCommand.sendCommand("UserConfigQuality;Medium");
				}
				Hide();
			}
		}

		public void QualityLowClicked()
		{
			if (!QualityLowCheck.activeSelf)
			{
				RenderingManager.setQualityLevel("Low");
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null) {
					executeMenuCommand.sendCommand("UserConfigQuality;Low");
				}
				Hide();
			}
		}

		/// <summary>
		/// Sends a command only; no local scapes state is changed here.
		/// </summary>
		public void ICEscapesButtonClicked()
		{
			if (!ICEscapesCheck.activeSelf)
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("ICEscapes");
				}
				Hide();
			}
		}

		/// <summary>
		/// Unguarded: sends the command and hides even when SpacingCheck is shown.
		/// </summary>
		public void SpacingButtonClicked()
		{
			ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
			if (executeMenuCommand != null)
			{
				executeMenuCommand.sendCommand("Reveal style settings...");
			}
			Hide();
		}

		public void FavorReflectionsButtonClicked()
		{
			if (!FavorReflectionsCheck.activeSelf)
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("UserConfigReflectionsVsAA;Better Reflections");
				}
				Hide();
			}
		}

		/// <summary>
		/// Unguarded; when ClientChooser.Maltese is false it calls setupLimitingDistance with true
		/// and 7, otherwise with false and 10000.
		/// </summary>
		public void ViewDistanceClicked()
		{
			if (!ClientChooser.Maltese)
				ClientChooser.setupLimitingDistance(true, 7f);
			else
				ClientChooser.setupLimitingDistance(false, 10000f);
			Hide();
		}

		public void DisableInteractivityClicked()
		{
			if (!InteractivityCheck.activeSelf)
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("UserConfigInteractivity;false");
				}
				Hide();
			}
		}

		public void TurnOffAutoLightsForRevealClicked()
		{
			if (!AutoLightsCheck.activeSelf)
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("Automatically add lights");
				}
				Hide();
			}
		}

		public void TurnOnClassicClicked()
		{
			if (!ClassicCheck.activeSelf)
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("Classic");
				}
				Hide();
			}
		}

		public void TurnReflectionsOffClicked()
		{
			if (!ReflectionsCheck.activeSelf)
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("UserConfigReflections;false");
				}
				Hide();
			}
		}

		/// <summary>
		/// Unguarded: always sends the command and hides.
		/// </summary>
		public void Legacy3DClicked()
		{
			ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
			if (executeMenuCommand != null)
			{
				executeMenuCommand.sendCommand("3D Settings...");
			}
			Hide();
		}

		public void EditSettingsClicked()
		{
			ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
			if (executeMenuCommand != null)
			{
				executeMenuCommand.sendCommand("3D Performance Settings");
			}
			Hide();
		}

		/// <summary>
		/// Opens an external page; the overlay stays open.
		/// </summary>
		public void RecommendedSpecsClicked()
		{
			Application.OpenURL("https://www.vendor.example/system-requirements");
		}

		/// <summary>
		/// Parameterless overload; calls the bool version with force false.
		/// </summary>
		public void PerformanceModeClicked()
		{
			PerformanceModeClicked(false);
		}

		/// <summary>
		/// force reapplies the preset even when performanceMode already equals Performance. In
		/// direct mode only a command is sent and local state is left alone; otherwise the preset
		/// is applied locally.
		/// </summary>
		public void PerformanceModeClicked(bool force)
		{
			if (!RenderingManager.Instance.performanceMode.Equals(PRESET_PERFORMANCE) || force)
			{
				if (Settings.connectDirectlyToICE)
				{
					ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
					if (executeMenuCommand != null)
					{
						executeMenuCommand.sendCommand("UserConfigPerformanceMode;Performance");
					}
				}
				else
				{
					changeToBetterPerformancePreset();
				}
			}
		}

		/// <summary>
		/// Static; it reaches the UI through updatePresetHighlight rather than an instance.
		/// performanceMode is set before the highlight refresh so the refresh reads the new mode;
		/// then classic style, no scapes, the empty world, Low quality and reflections off follow.
		/// </summary>
		internal static void changeToBetterPerformancePreset()
		{
			RenderingManager.Instance.performanceMode = PRESET_PERFORMANCE;
			Debug.Log("IxvoVo: Performance Preset set to " + RenderingManager.Instance.performanceMode);

			updatePresetHighlight();

			RenderingManager.set3dStyle(RenderingManager.Styles3DEnum.CLASSIC);
			EntityManager.Instance.iceScapesAllowedForIxvoVo = false;
			EntityManager.Instance.updateIceScapesDependencies();

			switchWorldToEmpty();

			RenderingManager.setQualityLevel("Low");

			RenderingManager.Instance.setReflectionsEnabled(false);
		}

		/// <summary>
		/// Requests the "Empty" level at the "World Center" site and reapplies the current
		/// background choice with a fixed colour.
		/// </summary>
		internal static void switchWorldToEmpty()
		{
			EntityManager.Instance.tryToLoadLevel = "Empty";
			ICEscapesManager.Instance.setIceScapesSiteLocation("World Center");
			EntityManager.Instance.updateBackgroundChoice(RenderingManager.Instance.backgroundChoice, new Color(0.6960965f, 0.6960965f, 0.7573529f));
		}

		/// <summary>
		/// Only acts outside direct mode; in direct mode the click does nothing. Unlike the other
		/// presets it refreshes just this instance's panel, then applies classic style, no scapes,
		/// the empty world, Medium quality and reflections on.
		/// </summary>
		public void BalancedModeClicked()
		{
			if (!RenderingManager.Instance.performanceMode.Equals(PRESET_BALANCED)
				&& !Settings.connectDirectlyToICE)
			{
				RenderingManager.Instance.performanceMode = PRESET_BALANCED;
				Debug.Log("IxvoVo: Performance Preset set to " + RenderingManager.Instance.performanceMode);

				updatePresetModeHighlight();

				RenderingManager.set3dStyle(RenderingManager.Styles3DEnum.CLASSIC);
				EntityManager.Instance.iceScapesAllowedForIxvoVo = false;
				EntityManager.Instance.updateIceScapesDependencies();

				switchWorldToEmpty();

				RenderingManager.setQualityLevel("Medium");

				RenderingManager.Instance.setReflectionsEnabled(true);
			}
		}

		/// <summary>
		/// Same shape as PerformanceModeClicked, without a force option.
		/// </summary>
		public void VisualsModeClicked()
		{
			if (!RenderingManager.Instance.performanceMode.Equals(PRESET_VISUALS))
			{
				if (Settings.connectDirectlyToICE)
				{
					ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
					if (executeMenuCommand != null)
					{
						executeMenuCommand.sendCommand("UserConfigPerformanceMode;Visuals");
					}
				}
				else
				{
					changeToBetterVisualsPreset();
				}
			}
		}

		/// <summary>
		/// Mirror of changeToBetterPerformancePreset: Reveal style, scapes allowed, last world
		/// restored, High quality, reflections on.
		/// </summary>
		internal static void changeToBetterVisualsPreset()
		{
			RenderingManager.Instance.performanceMode = PRESET_VISUALS;
			Debug.Log("IxvoVo: Performance Preset set to " + RenderingManager.Instance.performanceMode);

			updatePresetHighlight();

			RenderingManager.set3dStyle(RenderingManager.Styles3DEnum.REVEAL);
			EntityManager.Instance.iceScapesAllowedForIxvoVo = true;
			EntityManager.Instance.updateIceScapesDependencies();

			switchWorldToLastSent();

			RenderingManager.setQualityLevel("High");

			RenderingManager.Instance.setReflectionsEnabled(true);
		}

		/// <summary>
		/// Restores the last level and site sent by ICE only when scapes are enabled and a level
		/// was recorded; the background is reapplied in every case.
		/// </summary>
		internal static void switchWorldToLastSent()
		{
			if (EntityManager.Instance.iceScapesEnabled && (EntityManager.Instance.lastLevelSentByIce!=null))
			{
				EntityManager.Instance.tryToLoadLevel = EntityManager.Instance.lastLevelSentByIce;
				ICEscapesManager.Instance.setIceScapesSiteLocation(EntityManager.Instance.lastSiteSentByIce);
			}
			EntityManager.Instance.updateBackgroundChoice(RenderingManager.Instance.backgroundChoice, new Color(0.6960965f, 0.6960965f, 0.7573529f));
		}

		/// <summary>
		/// Sends the Custom command only when the mode differs, but always goes on to
		/// EditSettingsClicked, which sends its own command and hides.
		/// </summary>
		public void CustomModeClicked()
		{
			if (!RenderingManager.Instance.performanceMode.Equals(PRESET_CUSTOM))
			{
				ExecuteMenuCommandInvoker executeMenuCommand = (ExecuteMenuCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
				if (executeMenuCommand != null)
				{
					executeMenuCommand.sendCommand("UserConfigPerformanceMode;Custom");
				}
			}
			EditSettingsClicked();

		}

		/// <summary>
		/// Forwards to whichever preset panel is live for the current mode.
		/// </summary>
		internal void updatePresetModeHighlight()
		{
			PerformancePresetsUI panel = getPresetPerformancePanel();
			panel.updatePresetModeHighlight();
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			// In direct mode this class drives zenbevioFPSText; outside it
			// PerformancePresetsUI.Update drives its own FPSText, so one readout updates per mode.
			if (Settings.connectDirectlyToICE)
			{
				PerformancePresetsUI.updateFPSText(ref nextReport, zenbevioFPSText);
			}
		}

		/// <summary>
		/// Routes to the PerformanceOptionsUI held by the UI root for this client type; if none of
		/// the three client checks matches, nothing is refreshed.
		/// </summary>
		internal static void updatePresetHighlight()
		{
			if (ClientChooser.isWindowedClient())
				DesktopUI.Instance.PerformanceOptionsUI.updatePresetModeHighlight();
			else if (ClientChooser.isHMD())
				HMDUIManager.Instance.PerformanceOptionsUI.updatePresetModeHighlight();
			else if (ClientChooser.isWindowedARClient())
				MobileUIRootActions.Instance.PerformanceOptionsUI.updatePresetModeHighlight();
		}

		/// <summary>
		/// Next Time.time at which zenbevioFPSText may refresh; updateFPSText writes it through
		/// ref.
		/// </summary>
		private float nextReport = 0;

		internal bool isVisible()
		{
			return gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Shows the four preset buttons, their highlights and an FPS readout.
	/// </summary>
	public class PerformancePresetsUI : MonoBehaviour
	{
		public Toggle DontShowAgainToggle;
		public Button PerformanceButton;
		public Button BalancedButton;
		public Button VisualsButton;
		public Button CustomButton;
		public GameObject PerformanceHighlight;
		public GameObject BalancedHighlight;
		public GameObject VisualsHighlight;
		public GameObject CustomHighlight;
		public Text FPSText;
		
		/// <summary>
		/// Readout colours picked by updateFPSText for fps above the yellow-green threshold, above
		/// the red-yellow threshold, and otherwise; activeColor marks the current preset button.
		/// </summary>
		private static Color greenColor = new Color(0, 0.74509805f, 0);
		private static Color yellowColor = new Color(0.7411765f, 0.5568628f, 0.18431373f);
		private static Color redColor = new Color(0.74509805f, 0, 0);
		private static Color activeColor = new Color(0.12941177f, 0.60784316f, 0.22352941f);

		private float nextReport = 0;

		// Use this for initialization
		private void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			if (!Settings.connectDirectlyToICE)
			{
				updateFPSText(ref nextReport, FPSText);
			}
		}

		/// <summary>
		/// Refreshes at most every 0.2 seconds of Time.time: with nextReport 10.0, a frame at 10.05
		/// writes the text and sets nextReport to 10.25, and frames before then skip. The caller
		/// keeps nextReport, so separate readouts throttle independently.
		/// </summary>
		internal static void updateFPSText(ref float nextReport, Text FPSText)
		{
			if (Time.time > nextReport)
			{
				FPSText.text = string.Format("{0} FPS", SceneAnalyzer.Instance.avgFPS);
				// Comparisons are strict: fps exactly at the yellow-green threshold shows yellow,
				// and exactly at the red-yellow threshold shows red.
				if (SceneAnalyzer.Instance.avgFPS > SceneAnalyzer.getYellowGreenThreshold())
					FPSText.color = PerformancePresetsUI.greenColor;
				else if (SceneAnalyzer.Instance.avgFPS > SceneAnalyzer.getRedYellowThreshold())
					FPSText.color = PerformancePresetsUI.yellowColor;
				else
					FPSText.color = PerformancePresetsUI.redColor;
				nextReport = Time.time + 0.2F;
			}
		}

		/// <summary>
		/// Clears every button colour and highlight, then marks only the one matching
		/// performanceMode; an unrecognised mode leaves none marked. Each button and highlight is
		/// null-checked, so a panel may leave any of them unassigned.
		/// </summary>
		internal void updatePresetModeHighlight()
		{
			setNormalColor(PerformanceButton, Color.clear);
			setNormalColor(VisualsButton, Color.clear);
			setNormalColor(BalancedButton, Color.clear);
			setNormalColor(CustomButton, Color.clear);
			if (PerformanceHighlight)
				PerformanceHighlight.SetActive(false);
			if (VisualsHighlight)
				VisualsHighlight.SetActive(false);
			if (CustomHighlight)
				CustomHighlight.SetActive(false);
			if (BalancedHighlight)
				BalancedHighlight.SetActive(false);

			

			if (RenderingManager.Instance.performanceMode.Equals("Performance"))
			{
				if (PerformanceHighlight)
					PerformanceHighlight.SetActive(true);
				setNormalColor(PerformanceButton, activeColor);
			}
			else if (RenderingManager.Instance.performanceMode.Equals("Balanced"))
			{
				if (BalancedHighlight)
					BalancedHighlight.SetActive(true);
				setNormalColor(BalancedButton, activeColor);
			}
			else if (RenderingManager.Instance.performanceMode.Equals("Visuals"))
			{
				if (VisualsHighlight)
					VisualsHighlight.SetActive(true);
				setNormalColor(VisualsButton, activeColor);
			}
			else if (RenderingManager.Instance.performanceMode.Equals("Custom"))
			{
				if (CustomHighlight)
					CustomHighlight.SetActive(true);
				setNormalColor(CustomButton, activeColor);
			}
		}

		/// <summary>
		/// Button.colors is a ColorBlock struct, so it is copied, changed and assigned back;
		/// changing the copy alone would not reach the button.
		/// </summary>
		private void setNormalColor(Button button, Color color)
		{
			if (button)
			{
				var colors = button.colors;
				colors.normalColor = color;
				button.colors = colors;
			}
		}
	}
}

/*
 * Drives a hand-held menu of virtual buttons that a pointer presses by moving through them, and
 * switches between modes such as finish selection, measuring, a map, manufacturing info and a
 * menu. SetPointerPosition and ToggleMode turn presses into calls to EnterMode and
 * ExitCurrentMode, which keep a single current mode, set the hand controller's interaction mode
 * and show or hide the finishes palette or map. The map opens and closes through an Animator, and
 * Update polls its state to finish each transition. Markers are placed only once the map is idle,
 * using the world-to-map matrix that SetMapTexture builds. While the measuring tool is engaged,
 * presses go through MeasuringToolManager with the handler passed as a callback.
 */
using System;
using System.Collections.Generic;
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using IxvoVo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start fetches this required AudioSource into m_audioSource.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class TouchableMenu : MonoBehaviour
{
    /// <summary>
    /// Buttons tested against the pointer in SetPointerPosition; an index into this array is what
    /// userFingeredButton receives to identify the pressed button. Update activates or deactivates
    /// each one every frame from the demo and host settings.
    /// </summary>
    public VirtualButton[] m_Buttons;

    public FinishesPaletteUI FinishesMenuRoot;

    public Animator MapRoot;
    public Transform MapCenter;
    public GameObject MapLight;
    public GameObject PlayerMarkerPrefab;
    public GameObject StageMarkerPrefab;

    public Texture MapCorporateTexture;
    public Texture MapEducationTexture;
    public Texture MapHealthTexture;
    public Texture MapPartnerCampTexture;
    public SkinnedMeshRenderer[] MapRenderers;

    /// <summary>
    /// Each min/max pair is the world rectangle its map texture covers; SetMapTexture picks one
    /// pair together with its texture.
    /// </summary>
    public Vector3 MapCorporateWorldMin;
    public Vector3 MapCorporateWorldMax;
    public Vector3 MapEducationWorldMin;
    public Vector3 MapEducationWorldMax;
    public Vector3 MapHealthWorldMin;
    public Vector3 MapHealthWorldMax;
    public Vector3 MapPartnerCampWorldMin;
    public Vector3 MapPartnerCampWorldMax;
    /// <summary>
    /// CalculateMapPos adds each marker's transformed offset to this object's position.
    /// </summary>
    public GameObject MapOrigin;

    /// <summary>
    /// Matched case-insensitively as substrings of Settings.IceFileName in the order Corporate,
    /// Education, Health, Partner, so the first match wins.
    /// </summary>
    public string CorporateFileSearchString = "Corporate";
    public string EducationFileSearchString = "Education";
    public string HealthFileSearchString = "Health";
    public string PartnerCampFileSearchString = "Partner";

    /// <summary>
    /// Local height that CalculateMapPos gives every marker, replacing the projected y.
    /// </summary>
    public float MarkerYOffset = 0.001f;

    public enum ModeType
    {
        None,
        Exit,
        Finishes,
        Measuring,
        Map,
        ManufacturingInfo,
        Menu
    }

    /// <summary>
    /// Where the pointer was relative to the hovered button's press slab on the last call; a press
    /// fires only on a move from InFront into In.
    /// </summary>
    private enum RelativePosition
    {
        InFront,
        In,
        Behind
    }

    /// <summary>
    /// Opening and Closing last until Update sees the animator reach its idle or hold-close state;
    /// pointer input and mode toggles are ignored meanwhile.
    /// </summary>
    private enum MapState
    {
        Closed,
        Opening,
        Open,
        Closing
    }

    // radius of set from center
    private const float BUTTON_RADIUS = 0.015f;

    // thickness
    private const float BUTTON_THICKNESS = 0.005f;

    // +-
    private const float SCROLL_TOLERANCE = 0.01f;

    private const int ITEMS_SHOWN = 7;

    /* how much the velocity goes down per second */
    private const float DRAG = 0.4f;

    /* minimum velocity to stop the scroll */
    private const float MINIMUM_VELOCITY = 2f;

    private const float EPSILON = 0.05f;

    /// <summary>
    /// Maps each mode to the first button found for it, so a mode change can restyle that button
    /// even when it was not the one pressed. Start fills it from child buttons, and ToggleMode adds
    /// buttons it has not seen.
    /// </summary>
    private Dictionary<ModeType, VirtualButton> m_currentVirtualButtons = new Dictionary<ModeType, VirtualButton>();
    private ModeType m_currentMode;
    /// <summary>
    /// Index into m_Buttons of the button whose cylinder the pointer was last inside, or -1.
    /// </summary>
    private int m_buttonCurrentlyHovering;
    private RelativePosition m_currentHoverPosition;

    /// <summary>
    /// True when the pointer was inside the palette slab on the previous call, so the next call can
    /// scroll by the y change from lastFramePointerPosition, which is stored in palette-local
    /// space.
    /// </summary>
    private bool m_draggingScrollItems;
    private Vector3 lastFramePointerPosition;

    private FinishSwatchUI m_selectedFinish;

    private MapState m_currentMapState;
    private GameObject m_selfMarker;
    private List<GameObject> m_stageMarkers;
    /// <summary>
    /// Set on each HandleFinishPaletteMode call from the x and y test alone, without the depth
    /// test.
    /// </summary>
    private bool m_pointerInPalette;

    // Start is called before the first frame update
    void Start()
    {
        m_currentMode = ModeType.None;
        m_buttonCurrentlyHovering = -1;
        m_draggingScrollItems = false;

        // The map, its light and the palette start hidden; EnterMode shows them.
        if (MapRoot != null)
        {
            MapRoot.gameObject.SetActive(false);
        }
        if (MapLight != null)
        {
            MapLight.gameObject.SetActive(false);
        }
        m_stageMarkers = new List<GameObject>();

        if (FinishesMenuRoot != null)
        {
            FinishesMenuRoot.gameObject.SetActive(false);
        }

        m_audioSource = GetComponent<AudioSource>();

        var virtualButtons = GetComponentsInChildren<VirtualButton>();
        foreach (VirtualButton button in virtualButtons)
        {
            // Only the first button per mode is registered; the ContainsKey check keeps a
            // duplicate mode from making Add throw.
            if (!m_currentVirtualButtons.ContainsKey(button.Mode))
            {
                m_currentVirtualButtons.Add(button.Mode, button);
            }
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Visibility is re-evaluated every frame, so changing the demo or host setting at runtime
        // shows or hides buttons with no other call.
        for (int i = 0; i < m_Buttons.Length; i++)
        {
            if ((m_Buttons[i].DemosOnly && !IxvoVo.Settings.demosAndShows) || (m_Buttons[i].HostOnly && !IxvoVo.Settings.isHost))
            {
                m_Buttons[i].gameObject.SetActive(false);
            }
            else
            {
                m_Buttons[i].gameObject.SetActive(true);
            }
        }
        if (m_currentMapState == MapState.Closing)
        {
            var stateInfo = MapRoot.GetCurrentAnimatorStateInfo(0);
            // The map counts as closed, and is deactivated, only once the animator reaches the
            // hold-close state, so the close animation can play out.
            if (stateInfo.IsName("Base.HandControl_MapHoldClose"))
            {
                m_currentMapState = MapState.Closed;
                MapRoot.gameObject.SetActive(false);
                if (MapLight != null)
                {
                    MapLight.gameObject.SetActive(false);
                }
            }
        }
        else if (m_currentMapState == MapState.Opening)
        {
            var stateInfo = MapRoot.GetCurrentAnimatorStateInfo(0);
            // Markers are created only when the opening animation settles into idle, so they are
            // placed against the map at its final pose.
            if (stateInfo.IsName("Base.HandControl_MapIdle"))
            {
                m_currentMapState = MapState.Open;
                CreateAndPlaceMapMarkers();
            }
        }
        // The player marker follows the camera every frame while it exists.
        if (m_selfMarker != null)
        {
            PositionSelfMapMarker();
        }
    }


    /// <summary>
    /// Treats each active button as a flat cylinder of radius BUTTON_RADIUS around its local y
    /// axis, with |y| &lt; BUTTON_THICKNESS as the press slab. A press fires when the same button
    /// last saw the pointer InFront and the pointer now enters the slab, so the finger must
    /// approach from the front. For example, local y 0.008 then 0.002 presses, while -0.008 then
    /// 0.002 does not.
    /// </summary>
    public void SetPointerPosition(Vector3 position, HandControllerInput pointingController)
    {
        // Input is dropped while the map is animating or while in Exit mode.
        if (m_currentMapState == MapState.Opening || m_currentMapState == MapState.Closing || m_currentMode == ModeType.Exit)
        {
            return;
        }


        for (int i = 0; i < m_Buttons.Length; i++)
        {
            // Buttons hidden by Update are skipped.
            if (!m_Buttons[i].gameObject.activeSelf)
            {
                continue;
            }
            Vector3 buttonRelativePosition = m_Buttons[i].transform.InverseTransformPoint(position);
            // Dropping y gives the radial distance from the button's axis.
            Vector3 standardRelativePosition = new Vector3(buttonRelativePosition.x, 0, buttonRelativePosition.z);

            if (standardRelativePosition.magnitude < BUTTON_RADIUS)
            {
                if ((buttonRelativePosition.y < BUTTON_THICKNESS) &&
                    (buttonRelativePosition.y > -BUTTON_THICKNESS))
                {
                    if (m_buttonCurrentlyHovering == i &&
                        m_currentHoverPosition == RelativePosition.InFront)
                    {
                        // While measuring is engaged, the press is handed to the measuring tool
                        // manager with userFingeredButton as the callback and its arguments boxed
                        // in an object array.
                        if (m_currentMode == ModeType.Measuring &&
                            MeasuringToolManager.Instance.isEngaged())
                        {
                            MeasuringToolManager.Instance.clickMeasureToolButton(
                                userFingeredButton, MeasuringToolManager.Instance.defaultMeasureToolAction,
                                new object[] { pointingController, i });
                        }
                        else
                        {
                            userFingeredButton(pointingController, i);
                        }
                    }
                    // Setting In after the check means staying inside the slab does not repeat the
                    // press.
                    m_currentHoverPosition = RelativePosition.In;
                }
                else if (buttonRelativePosition.y >= BUTTON_THICKNESS)
                {
                    m_currentHoverPosition = RelativePosition.InFront;
                    // The button of the current mode keeps its Selected look; only other buttons
                    // get hover styling.
                    if (m_currentMode != m_Buttons[i].Mode)
                    {
                        m_Buttons[i].Highlight();
                    }
                }
                else
                {
                    m_currentHoverPosition = RelativePosition.Behind;
                    if (m_currentMode != m_Buttons[i].Mode)
                    {
                        m_Buttons[i].Normal();
                    }
                }

                // One hover state is shared by all buttons; the last button in this loop that
                // contains the pointer holds it.
                m_buttonCurrentlyHovering = i;
            }
            else
            {
                // Leaving the cylinder clears the hover index only if this button held it.
                if (m_buttonCurrentlyHovering == i)
                {
                    m_buttonCurrentlyHovering = -1;
                }
                if (m_currentMode != m_Buttons[i].Mode)
                {
                    m_Buttons[i].Normal();
                }
            }
        }
    }

    /// <summary>
    /// Takes [HandControllerInput, button index] as boxed params so it can also serve as a
    /// measuring-tool callback. Pressing the current mode's button leaves that mode; any other
    /// button enters its own mode, which exits the current one first.
    /// </summary>
    private void userFingeredButton(params object[] parameters)
    {
        HandControllerInput pointingController = (HandControllerInput)parameters[0];
        int i = (int)parameters[1];
        if (m_currentMode == m_Buttons[i].Mode)
        {
            ExitCurrentMode();
            pointingController.Rumble();
            m_Buttons[i].Normal();
        }
        else
        {
            m_Buttons[i].Select();
            pointingController.Rumble();
            EnterMode(m_Buttons[i].Mode);
        }
    }

    /// <summary>
    /// Maps the other hand into the palette background's local space and tests it against the
    /// background rect in x and y and against SCROLL_TOLERANCE in depth. Within BUTTON_THICKNESS of
    /// the surface, it also tests swatch presses. While the hand stays inside, vertical motion
    /// scrolls the list by the local y change since the last call; for example, local y 0.10 then
    /// 0.13 scrolls by 0.03.
    /// </summary>
    public void HandleFinishPaletteMode(Vector3 otherHandPosition)
    {
        if (FinishesMenuRoot != null)
        {
            Vector3 otherHandPositionPaletteSpace = FinishesMenuRoot.Background.transform.InverseTransformPoint(otherHandPosition);
            RectTransform colorBackgroundRect = FinishesMenuRoot.Background.GetComponent<RectTransform>();
            bool pointInX = otherHandPositionPaletteSpace.x > colorBackgroundRect.rect.xMin && otherHandPositionPaletteSpace.x < colorBackgroundRect.rect.xMax;
            bool pointInY = otherHandPositionPaletteSpace.y > colorBackgroundRect.rect.yMin && otherHandPositionPaletteSpace.y < colorBackgroundRect.rect.yMax;
            bool pointInZ = Math.Abs(otherHandPositionPaletteSpace.z) < SCROLL_TOLERANCE;
            m_pointerInPalette = pointInX && pointInY;
            if (pointInX && pointInY && pointInZ)
            {
                // check if there's a push to enter
                if (Math.Abs(otherHandPositionPaletteSpace.z) < BUTTON_THICKNESS)
                {
                    FinishesMenuRoot.CheckForButtonPress(otherHandPosition);
                }

                // if we gave already pressed inside the rectangle
                if (m_draggingScrollItems)
                {
                    // Only the second and later consecutive calls inside the slab scroll, so
                    // entering does not jump by the distance from an old position.
                    FinishesMenuRoot.Scroll(new Vector3(0, (otherHandPositionPaletteSpace.y - lastFramePointerPosition.y), 0));
                }

                lastFramePointerPosition = otherHandPositionPaletteSpace;
                m_draggingScrollItems = true;
                return;
            }

            // Leaving the slab ends the drag.
            m_draggingScrollItems = false;
        }
    }

    public bool isPointerInPalette()
    {
        return m_pointerInPalette;
    }

    public bool ShouldShowPointer(Vector3 position)
    {
        // Only Measuring and ManufacturingInfo show the pointer; every other mode returns false.
        switch (m_currentMode)
        {
            case ModeType.Finishes:
                return false;
            case ModeType.Measuring:
            case ModeType.ManufacturingInfo:
                return true;
            case ModeType.Map:
            case ModeType.Menu:
                return false;
        }
        return false;
    }

    public void openMenu()
    {
        // Switches the UI state only when no mode is active, and leaves m_currentMode unchanged.
        if (m_currentMode == ModeType.None)
        {
            IxvoVo.ApplicationUIState.setUIState(IxvoVo.UIState.RunningWithMenu);
        }
    }

    public ModeType getCurrentMode()
    {
        return m_currentMode;
    }

    /// <summary>
    /// Restores the current mode's button, undoes that mode's side effects and sets the mode to
    /// None; with mode None no case applies.
    /// </summary>
    public void ExitCurrentMode()
    {
        if (m_currentVirtualButtons.ContainsKey(m_currentMode))
        {
            m_currentVirtualButtons[m_currentMode].Normal();
        }
        
        ModeType oldMode = m_currentMode;
        switch (oldMode)
        {
            case ModeType.Finishes:
                HideScrollingMenu();
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.NormalMode;
                break;
            case ModeType.Measuring:
                MeasuringToolManager.Instance.setEngaged(false);
                break;
            case ModeType.Map:
                DestroyMapMarkers();
                // The map stays active until Update sees the close animation finish.
                MapRoot.SetTrigger("Close");
                m_currentMapState = MapState.Closing;
                break;
            case ModeType.Exit:
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.NormalMode;
                break;
            case ModeType.Menu:
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.NormalMode;
                break;
            case ModeType.ManufacturingInfo:
                RequestManufacturingInfoCommandInvoker manufacturingInfoInvoker = (RequestManufacturingInfoCommandInvoker)ConnectionManager.Instance.getCommand(typeof(RequestManufacturingInfoCommandInvoker));
                // The null-conditional skips the request when the connection manager returns no
                // such command.
                manufacturingInfoInvoker?.requestInfo(0);
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.NormalMode;
                break;
        }
        m_currentMode = ModeType.None;
    }

    /// <summary>
    /// Entry point for buttons pressed without the pointer. While the Menu mode is active, only the
    /// Menu and Exit buttons react. The button is registered for its mode if none is yet, so later
    /// restyling can reach it.
    /// </summary>
    public void ToggleMode(VirtualButton virtualButton)
    {
        if (m_currentMapState == MapState.Opening || m_currentMapState == MapState.Closing || m_currentMode == ModeType.Exit)
        {
            return;
        }

        if (!m_currentVirtualButtons.ContainsKey(virtualButton.Mode))
        {
            m_currentVirtualButtons.Add(virtualButton.Mode, virtualButton);
        }

        if (m_currentMode == ModeType.Menu && virtualButton.Mode != ModeType.Menu && virtualButton.Mode != ModeType.Exit)
        {
            return;
        }
        if (m_currentMode == ModeType.Measuring &&
            MeasuringToolManager.Instance.isEngaged())
        {
            // As with pointer presses, an engaged measuring tool receives the toggle as a callback
            // with the button boxed as its argument.
            MeasuringToolManager.Instance.clickMeasureToolButton(ToggleModeInternal, MeasuringToolManager.Instance.defaultMeasureToolAction,
                new object[] { virtualButton });
        }
        else
        {
            ToggleModeInternal(virtualButton);
        }
    }

    /// <summary>
    /// Takes the VirtualButton as the first boxed parameter. Toggling Menu off first returns the UI
    /// to Running when connected, or to Discovery otherwise.
    /// </summary>
    private void ToggleModeInternal(params object[] parameters)
    {
        VirtualButton virtualButton = (VirtualButton)parameters[0];

        if (m_currentMode == virtualButton.Mode)
        {
            if (m_currentMode == ModeType.Menu)
            {
                if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
                {
                    ApplicationUIState.setUIState(UIState.Running);
                }
                else
                {
                    ApplicationUIState.setUIState(UIState.Discovery);
                }
            }

            ExitCurrentMode();
        }
        else
        {
            EnterMode(virtualButton.Mode);
        }
    }

    /// <summary>
    /// Always exits the current mode first, so its teardown runs before the new mode's setup, and
    /// then selects the new mode's registered button.
    /// </summary>
    public void EnterMode(ModeType which)
    {
        ExitCurrentMode();
        m_currentMode = which;
        if (m_currentVirtualButtons.ContainsKey(m_currentMode))
        {
            m_currentVirtualButtons[m_currentMode].Select();
        }

        switch (which)
        {
            case ModeType.Finishes:

                if (UserInteractionManager.Instance == null)
                {
                    Debug.Log("UserInteractionManager.Instance is null!!!");
                }

                if (UserInteractionManager.Instance.IceFinishMaterials == null)
                {
                    Debug.Log("UserInteractionManager.Instance.IceFinishMaterials is null!!!");
                }
                else
                {
				// Holds a lock on the shared materials list while the palette is built from it.
				lock (UserInteractionManager.Instance.IceFinishMaterials)
                {
                    ShowScrollingMenu(UserInteractionManager.Instance.IceFinishMaterials);
                }
                }
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.ChangingFinishes;

                break;
            case ModeType.Measuring:
                MeasuringToolManager.Instance.setEngaged(true);
                break;
            case ModeType.Map:
                // If no map matches the current file, the mode is reset to None.
                if (SetMapTexture())
                {
                    if (MapRoot == null)
                    {
                        Debug.Log("MapRoot is null!!!");
                    }

                    if (MapRoot.gameObject == null)
                    {
                        Debug.Log("MapRoot.gameObject is null!!!");
                    }

                    MapRoot.gameObject.SetActive(true);
                    if (MapLight != null)
                    {
                        MapLight.gameObject.SetActive(true);
                    }
                    MapRoot.SetTrigger("Open");
                    m_currentMapState = MapState.Opening;
                }
                else
                {
                    m_currentMode = ModeType.None;
                }
                break;
            case ModeType.Exit:
                // Exit only opens a confirmation dialog: yes runs the reconnect action, and no
                // calls ExitCurrentMode, which returns to None.
                ApplicationUIState.showYesNoDialog("Leave Experience?", "You are about to leave this experience. Are you sure?", UserInteractionManager.Instance.executeReconnectAction, ExitCurrentMode);
                break;
            case ModeType.Menu:
                ApplicationUIState.setUIState(UIState.RunningWithMenu);
                break;
            case ModeType.ManufacturingInfo:
                HandControllerInput.interactionMode = HandControllerInput.InteractionMode.ManufacturingInfo;
                break;
        }
    }

    /// <summary>
    /// Chooses a map texture and world bounds from the Ice file name and builds worldToMapTex,
    /// which takes a world point to coordinates centred on the bounds' midpoint, scaled by the
    /// bounds' extent and negated. Returns false, leaving the matrix and textures unchanged, when
    /// no search string matches. A null texture still returns true but leaves the renderers'
    /// textures as they were.
    /// </summary>
    private bool SetMapTexture()
    {
        // find the relevant map object and texture
        Texture tex = null;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        if (Settings.IceFileName.ToLower().Contains(CorporateFileSearchString.ToLower()))
        {
            tex = MapCorporateTexture;
            min = MapCorporateWorldMin;
            max = MapCorporateWorldMax;
        }
        else if (Settings.IceFileName.ToLower().Contains(EducationFileSearchString.ToLower()))
        {
            tex = MapEducationTexture;
            min = MapEducationWorldMin;
            max = MapEducationWorldMax;
        }
        else if (Settings.IceFileName.ToLower().Contains(HealthFileSearchString.ToLower()))
        {
            tex = MapHealthTexture;
            min = MapHealthWorldMin;
            max = MapHealthWorldMax;
        }
        else if (Settings.IceFileName.ToLower().Contains(PartnerCampFileSearchString.ToLower()))
        {
            tex = MapPartnerCampTexture;
            min = MapPartnerCampWorldMin;
            max = MapPartnerCampWorldMax;
        }
        else
        {
            return false;
        }

        // With min (0,0,0) and max (100,0,50), the scale is (-100,-1,-50) and the translation is
        // (50,0,25). The inverse sends (50,0,25) to the origin, (100,0,50) to (-0.5,0,-0.5) and
        // (0,0,0) to (0.5,0,0.5).
        Matrix4x4 mapScale = Matrix4x4.Scale(new Vector3(max.x - min.x, 1f, max.z - min.z) * -1);
        Matrix4x4 mapTranslate = Matrix4x4.Translate((max + min) / 2);
        worldToMapTex = mapTranslate * mapScale;
        worldToMapTex = Matrix4x4.Inverse(worldToMapTex);

        if (tex != null)
        {
            foreach (SkinnedMeshRenderer mapRenderer in MapRenderers)
            {
                mapRenderer.material.SetTexture("_MainTex", tex);
            }
        }
        return true;
    }

    void ShowScrollingMenu(List<UserInteractionManager.FinishSwatchInfo> materials)
    {
        // A null or empty list leaves the palette hidden.
        if (materials == null || materials.Count == 0)
        {
            return;
        }

        FinishesMenuRoot.gameObject.SetActive(true);

        // The problem for some configs is that IceFinishMaterials will always have a null texture and we need to get it from the interactiveObject through a MeshRenderer if possible
        for (var i = 0; i < materials.Count; i++)
        {
            // A missing texture is taken from the first MeshRenderer under the finish's
            // interactive object and written back into the shared list, so later opens reuse it.
            if (materials[i].texture == null && materials[i].interactiveObject != null && materials[i].interactiveObject.interactive != null)
            {
                var mr = materials[i].interactiveObject.interactive.GetComponentInChildren<MeshRenderer>();
                   
                if (mr != null)
                {
                    materials[i].texture = (Texture2D) (mr.material.mainTexture);
                }
                else
                {
                    Debug.Log("There is a missing texture for finish " + materials[i].categoryName + " " + materials[i].name + " " + materials[i].interactiveObject.action);
                }
            }
            // The index i becomes the swatch's ID, which GetSelectedFinish uses to find the finish
            // again in the same list.
            FinishesMenuRoot.AddFinish(i, materials[i].texture, materials[i].color,
                materials[i].categoryName, materials[i].subCategoryName,
                materials[i].name, SetSelectedFinish);
        }
    }

    private void HideScrollingMenu()
    {
        FinishesMenuRoot.Cleanup();
        FinishesMenuRoot.gameObject.SetActive(false);
    }


    /// <summary>
    /// Given to each swatch as its click callback; unselects the previously recorded swatch and
    /// then rumbles the dominant hand.
    /// </summary>
    public void SetSelectedFinish(FinishSwatchUI clicked)
    {
        if (m_selectedFinish != null)
        {
            m_selectedFinish.Unselect();
        }
        m_selectedFinish = clicked;
        UserInteractionManager.Instance.RumbleDominantHand();
    }

    public UserInteractionManager.FinishSwatchInfo GetSelectedFinish()
    {
        // Returns null when there is no list, the list is empty, nothing is selected, or the
        // stored ID is past the end of the list.
        if (UserInteractionManager.Instance.IceFinishMaterials != null &&
            UserInteractionManager.Instance.IceFinishMaterials.Count > 0 &&
            m_selectedFinish != null &&
            m_selectedFinish.ID < UserInteractionManager.Instance.IceFinishMaterials.Count)
        {
            return UserInteractionManager.Instance.IceFinishMaterials[m_selectedFinish.ID];
        }

        return null;
    }

    /// <summary>
    /// Instantiates the player marker and one stage marker per VR destination under MapCenter,
    /// scaled by 3/8 in x and z. Render queue 3002 for the player and 3001 for stages draws the
    /// player marker after the stage markers.
    /// </summary>
    private void CreateAndPlaceMapMarkers()
    {
        m_selfMarker = GameObject.Instantiate(PlayerMarkerPrefab, MapCenter);
        m_selfMarker.transform.localScale = new Vector3(3f / 8f, 1f, 3f / 8f);
        MeshRenderer[] renderers = m_selfMarker.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer r in renderers)
        {
            r.material.renderQueue = 3002;
        }
        PositionSelfMapMarker();

        if (EntityManager.Instance != null && MapRenderers.Length > 0)
        {
            List<VRDestination> destinationList = EntityManager.Instance.getVRDestinationList();
            for (int i = 0; i < destinationList.Count; i++)
            {
                GameObject marker = GameObject.Instantiate(StageMarkerPrefab, MapCenter);
                marker.transform.localScale = new Vector3(3f / 8f, 1f, 3f / 8f);
                marker.transform.position = CalculateMapPos(destinationList[i].getUnityEye());
                MeshRenderer markerRenderer = marker.GetComponentInChildren<MeshRenderer>();
                markerRenderer.material.renderQueue = 3001;
                m_stageMarkers.Add(marker);
            }
        }
    }

    /// <summary>
    /// Projects a point through worldToMapTex, scales x by the first map renderer's local bounds y
    /// size and z by its z size, and sets the height to MarkerYOffset. It then turns that local
    /// vector into a world offset from MapOrigin. When inWorldSpace is false, the point is first
    /// taken into the IceScapes origin's local space.
    /// </summary>
    private Vector3 CalculateMapPos(Vector3 pos, bool inWorldSpace = true)
    {
        if (!inWorldSpace)
        {
            pos = ICEscapesManager.Instance.getIceScapesOriginObject().transform.InverseTransformPoint(pos);
        }

        Vector3 mapPos = worldToMapTex.MultiplyPoint(pos);
        mapPos.x *= MapRenderers[0].localBounds.size.y;
        mapPos.y = MarkerYOffset;
        mapPos.z *= MapRenderers[0].localBounds.size.z;

        mapPos = MapRenderers[0].gameObject.transform.TransformVector(mapPos);
        return MapOrigin.transform.position + mapPos;
    }

    /// <summary>
    /// Places the player marker from the main camera's position, passed as not in world space, and
    /// orients it by the camera's rotation; nothing moves when there is no main camera.
    /// </summary>
    private void PositionSelfMapMarker()
    {
        var camera = ClientChooser.getMainCamera();
        if (camera != null)
        {
            m_selfMarker.transform.position = CalculateMapPos(camera.transform.position, false);

            var playerMapMarker = m_selfMarker.GetComponent<PlayerMapMarker>();
            if (playerMapMarker != null)
            {
                playerMapMarker.Orient(camera.transform.rotation);
            }
        }
    }

    private void DestroyMapMarkers()
    {
        if (m_selfMarker != null)
        {
            GameObject.Destroy(m_selfMarker);
            // Nulling the reference stops Update from repositioning the marker; the stage list is
            // cleared for the next open.
            m_selfMarker = null;
        }
        for (int i = 0; i < m_stageMarkers.Count; i++)
        {
            GameObject.Destroy(m_stageMarkers[i]);
        }
        m_stageMarkers.Clear();
    }
    
    /// <summary>
    /// Rebuilt by SetMapTexture each time a map opens, and read by CalculateMapPos.
    /// </summary>
    private Matrix4x4 worldToMapTex;
    private AudioSource m_audioSource;
}

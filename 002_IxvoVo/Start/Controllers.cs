// The start's part for the VR hand controllers: what the two HandControllerInput reach once
// UserInteractionManager.SetupControllers has made them (their Start's teleport, arrow, pointer and label prefabs, the
// calibration manager that leaving calibration resets), what a controller action then reaches (the two-grip group
// move's controller manager, centre marker and highlight material), and SteamVR's tracked controllers in its rig; and
// the scene's unattended client (AutomationManager), idle unless properties.txt sets it, with the drag navigation that
// its layout move takes (the phone's UI holds its own, which wakes later and is the one its Instance names there).
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;
using VRTK;

public static partial class Program
{
    static void Controllers(ClientChooser chooser, UserInteractionManager interaction, EntityManager entities, GameObject prefabs)
    {
        interaction.TeleportFXPrefab = Child(prefabs, "TeleportFX");
        interaction.FloatingPanelCanvasPrefab = Child(prefabs, "FloatingPanelCanvas", typeof(RectTransform), typeof(Canvas));
        Child(interaction.FloatingPanelCanvasPrefab, "Text", typeof(RectTransform), typeof(Text));
        Calibration calibration = Found<Calibration>();
        calibration.PointerStickPrefab = Child(prefabs, "PointerStick", typeof(MeshRenderer));
        calibration.clickArrowMarkerPrefab = Child(prefabs, "ClickArrowMarker", typeof(MeshRenderer));
        Root("CalibrationManager", typeof(CalibrationManager));
        Root("AutomationManager", typeof(AutomationManager));
        Root("DragNavigationController", typeof(DragNavigationController));

        // SteamVR's controllers are tracked objects that the rig's controller manager numbers; both grips pressed move a group.
        GameObject left = chooser.ViveCameraRig.transform.Find("Controller (left)").gameObject;
        GameObject right = chooser.ViveCameraRig.transform.Find("Controller (right)").gameObject;
        foreach (GameObject controller in new[] { left, right })
        {
            controller.AddComponent<SteamVR_TrackedObject>();
            controller.AddComponent<VRTK_ControllerEvents>();
        }
        entities.ControllerManager = chooser.ViveCameraRig.AddComponent<SteamVR_ControllerManager>();
        entities.ControllerManager.left = left;
        entities.ControllerManager.right = right;
        entities.CenterMarkerPrefab = Child(prefabs, "CenterMarker");
        entities.HighlightMaterial = new Material(Shader.Find("Standard"));
    }
}

/*
 * Holds one optional page variant per supported display shape. ShowGraphicForAspectRatio activates
 * the variant matching the requested aspect ratio and deactivates the other four.
 * HasGraphicForAspectRatio reports whether that variant is assigned, so callers can check before
 * switching.
 */
using UnityEngine;

/*  
 *  This script goes on each separate page prefab root level. It allows us to contain and change between the 3 different
 *  supported aspect ratios on Mobile UI and 16:9 on Desktop and HMD UI.
 *  
 *  IMPORTANT!: YOU MUST BUILD AN INSTANCE OF ALL PAGES FOR EACH ASPECT RATIO!
 */

public class PageAspectRatio : MonoBehaviour {
    /// <summary>
    /// Any slot may be left unassigned; the explicit null checks skip it. Unity's overloaded
    /// null check also skips a destroyed object.
    /// </summary>
    public GameObject Mobile16x9;
    public GameObject Mobile19Point5x9;
    public GameObject Mobile4x3;
    public GameObject Desktop16x9;
    public GameObject VR16x9;

    /// <summary>
    /// Each case writes all five slots, so the result does not depend on which variant was active
    /// before. For example, Mobile_AspectRatio_4x3 turns Mobile4x3 on and the other four off. If
    /// the target slot is unassigned, every assigned variant ends up hidden.
    /// </summary>
    public void ShowGraphicForAspectRatio(ClientChooser.AspectRatioDevice aspect)
    {
        switch (aspect)
        {
            case ClientChooser.AspectRatioDevice.Mobile_AspectRatio_16x9:
                if (Mobile16x9 != null) Mobile16x9.SetActive(true);
                if (Mobile19Point5x9 != null) Mobile19Point5x9.SetActive(false);
                if (Mobile4x3 != null) Mobile4x3.SetActive(false);
                if (Desktop16x9 != null) Desktop16x9.SetActive(false);
                if (VR16x9 != null) VR16x9.SetActive(false);
                break;

            case ClientChooser.AspectRatioDevice.Mobile_AspectRatio_19Point5x9:
                if (Mobile16x9 != null) Mobile16x9.SetActive(false);
                if (Mobile19Point5x9 != null) Mobile19Point5x9.SetActive(true);
                if (Mobile4x3 != null) Mobile4x3.SetActive(false);
                if (Desktop16x9 != null) Desktop16x9.SetActive(false);
                if (VR16x9 != null) VR16x9.SetActive(false);
                break;

            case ClientChooser.AspectRatioDevice.Mobile_AspectRatio_4x3:
                if (Mobile16x9 != null) Mobile16x9.SetActive(false);
                if (Mobile19Point5x9 != null) Mobile19Point5x9.SetActive(false);
                if (Mobile4x3 != null) Mobile4x3.SetActive(true);
                if (Desktop16x9 != null) Desktop16x9.SetActive(false);
                if (VR16x9 != null) VR16x9.SetActive(false);
                break;

            case ClientChooser.AspectRatioDevice.Desktop_AspectRatio_16x9:
                if (Mobile16x9 != null) Mobile16x9.SetActive(false);
                if (Mobile19Point5x9 != null) Mobile19Point5x9.SetActive(false);
                if (Mobile4x3 != null) Mobile4x3.SetActive(false);
                if (Desktop16x9 != null) Desktop16x9.SetActive(true);
                if (VR16x9 != null) VR16x9.SetActive(false);
                break;

            case ClientChooser.AspectRatioDevice.VR_AspectRatio_16x9:
                if (Mobile16x9 != null) Mobile16x9.SetActive(false);
                if (Mobile19Point5x9 != null) Mobile19Point5x9.SetActive(false);
                if (Mobile4x3 != null) Mobile4x3.SetActive(false);
                if (Desktop16x9 != null) Desktop16x9.SetActive(false);
                if (VR16x9 != null) VR16x9.SetActive(true);
                break;

            // An aspect value outside the five handled ones only logs an error and leaves every
            // slot as it was.
            default:
                Debug.LogError($"Unknown aspect ratio ({aspect}) in PageAspectRatio");
                break;
        }
    }

    /// <summary>
    /// Returns false for an unassigned slot and for any aspect value the switch does not handle.
    /// </summary>
    public bool HasGraphicForAspectRatio(ClientChooser.AspectRatioDevice aspect)
    {
        switch (aspect)
        {
            case ClientChooser.AspectRatioDevice.Desktop_AspectRatio_16x9:
                return (Desktop16x9 != null);

            case ClientChooser.AspectRatioDevice.Mobile_AspectRatio_16x9:
                return (Mobile16x9 != null);

            case ClientChooser.AspectRatioDevice.Mobile_AspectRatio_19Point5x9:
                return (Mobile19Point5x9 != null);

            case ClientChooser.AspectRatioDevice.Mobile_AspectRatio_4x3:
                return (Mobile4x3 != null);

            case ClientChooser.AspectRatioDevice.VR_AspectRatio_16x9:
                return (VR16x9 != null);
        }

        return false;
    }
}

/*
 * Only one post-processing look applies at a time, and currentVolume records the volume last
 * passed to activate.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Holds the scene's post-processing volumes; activate turns the chosen one on and the others off.
/// </summary>
public class PPVolumeChooser : MonoBehaviour
{
    public PostProcessVolume normalVolume;
    public PostProcessVolume vrVolume;
    public PostProcessVolume oldTVVolume;
    public PostProcessVolume mosaicVolume;
    public PostProcessVolume pixelizedVolume;
    public PostProcessVolume edgeDetectionVolume;

    public PostProcessVolume currentVolume;

    public void activate(PostProcessVolume volume)
    {
        // Unassigned slots are skipped; passing null, or a volume not in this list, deactivates
        // every assigned one while currentVolume still takes the passed value.
        foreach (PostProcessVolume v in new[] { normalVolume, vrVolume, oldTVVolume, mosaicVolume, pixelizedVolume, edgeDetectionVolume })
        {
            if (v != null)
            {
                v.gameObject.SetActive(v == volume);
                v.enabled = v == volume;
            }
        }
        currentVolume = volume;
    }
}

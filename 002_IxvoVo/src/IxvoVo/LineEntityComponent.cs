/*
 * Applies layer transparency to a line entity. Every matching line renderer, including inactive
 * ones, gets an alpha of one minus the transparency.
 */
using UnityEngine;

namespace IxvoVo
{
    class LineEntityComponent : EntityComponent
    {
        public override void UpdateTransparency(string layerId, float newTransparencyValue)
        {
            DigitalRuby.FastLineRenderer.FastLineRenderer[] lineRenderers = gameObject.GetComponentsInChildren<DigitalRuby.FastLineRenderer.FastLineRenderer>(true);
            foreach (DigitalRuby.FastLineRenderer.FastLineRenderer lineRenderer in lineRenderers)
            {
                if (layerId.Equals(LayerID) || lineRenderer.LayerID.Equals(layerId))
                {
                    lineRenderer.LayerAlpha = 1 - newTransparencyValue;
                    // Activity follows the alpha. Transparency 1 gives alpha 0 and deactivates the
                    // renderer's object, while 0.3 gives alpha 0.7 and reactivates it if it was
                    // inactive.
                    if (!lineRenderer.gameObject.activeSelf && lineRenderer.LayerAlpha > 0)
                    {
                        lineRenderer.gameObject.SetActive(true);
                    }
                    else if (lineRenderer.gameObject.activeSelf && lineRenderer.LayerAlpha == 0)
                    {
                        lineRenderer.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}

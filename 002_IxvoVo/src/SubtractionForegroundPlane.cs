/*
 * Polls each frame until CompositingPlane supplies a webcam texture, then binds it once as this
 * object's main material texture.
 */
using UnityEngine;

public class SubtractionForegroundPlane : MonoBehaviour
{

    /* Texture to assign to material */
    private WebCamTexture texture;

    void Start()
    {
        Debug.Log(this.gameObject.name + " started.");
    }

    void Update()
    {
        /* Try to find the texture */
        if (this.texture == null)
        {
            this.texture = CompositingPlane.GetCameraTexture();
            if (this.texture != null)
            {
                Renderer renderer = this.GetComponent<Renderer>();

                // Without a Renderer, the texture is still stored but never assigned, and polling
                // stops.
                if (renderer != null)
                {
                    renderer.material.SetTexture("_MainTex", this.texture);
                }
            }
        }
    }
}

using System.Collections;
using UnityEngine;

/// <summary>
/// This script gradually fades the opacity of an objects Material color over a time.
/// </summary>

public class FadeGlass : MonoBehaviour
{
    /// <summary>
    /// The rate at which the target objecs material should fade.
    /// </summary>
    [Range(0.1f, 1f)]
    public float fadeSpeed = 1.0f;

    private Material m_Material;

    private Color m_Color;

    private void Start()
    {
        // .material returns a per-renderer copy, so only this object fades.
        m_Material = GetComponent<Renderer>().material;
        // Only the RGB is kept; alpha always starts at 1, whatever the original value.
        m_Color = m_Material.color;
        StartCoroutine(AlphaFade());
    }

    /// <summary>
    /// Fades the material's alpha value from 1 to 0.
    /// </summary>
    private IEnumerator AlphaFade()
    {
        // Loop will run until the alpha chanel is Zero. At Zero, the material will be fully transparent.
        float alpha = 1.0f;
        while (alpha > 0.0f)
        {
            // At fadeSpeed 1, alpha hits 0 after about 1 s; at 0.1 it takes about 10 s. The last
            // value written may be just below 0.
            alpha -= fadeSpeed * Time.deltaTime;
            m_Material.color = new Color(m_Color.r, m_Color.g, m_Color.b, alpha);
            yield return null;
        }
    }
}

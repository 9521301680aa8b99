/*
 * Builds a square greyscale texture from layered periodic Perlin noise, puts it on this object's
 * material and can save it as a JPEG. Start must run first, since it creates the noise generator
 * and caches the material; each generation picks new random offsets, and saving needs a texture
 * already generated.
 */
using System.IO;
using UnityEngine;

public class NoiseTextureGenerator : MonoBehaviour
{
	public int Size = 128;
    public float NoiseMagnitude = 1;
    public float Frequency = 32f;
    public float Lacunarity = 4f;
    public float Gain = 0.8f;
    public int Layers = 5;
    public float XAnimationSpeed = 0.01f; // this is the speed of the panning in the texture
    public float YAnimationSpeed = 0.02f; // this is the speed of the panning in the texture


    public string Path = "/IxvoVo/Resources/Textures/";
    public string Filename = "GeneratedNoise.jpg";

    public float[] layerScales = new float[]
    {
        1.1f,
        1.5f,
        5f,
        7f
    };

    public float[] layerWeights = new float[]
    {
        0.2f,
        0.2f,
        0.2f,
        0.4f
    };

    private float startingXOffset;
    private float startingYOffset;

    private Material mainMaterial;
    private Texture2D noiseTexture;
    private PeriodicPerlinNoise noiseGenerator;

    void Start()
    {
        Debug.Log(gameObject.name + " started. 1 of 2");
        noiseGenerator = new PeriodicPerlinNoise(Size);

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        mainMaterial = meshRenderer.material;

        // Range with int arguments returns a whole number from 0 to 9, so the offsets are
        // integers.
        startingXOffset = UnityEngine.Random.Range(0, 10);
        startingYOffset = UnityEngine.Random.Range(0, 10);

        Debug.Log(gameObject.name + " started. 2 of 2");
    }

    void Update()
    {
       
    }

    public Texture2D generateTexture()
    {
        Texture2D texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
        Color color = new Color();
        for (int i = 0; i < Size; i++)
        {
            for (int j = 0; j < Size; j++)
            {
                // Coordinates step 1/Frequency per pixel; with Size 128 and Frequency 32 the grid
                // spans 4 units, and the value passed to the noise call is RoundToInt(128/32) = 4,
                // matching that span.
                float x = i / Frequency + startingXOffset;
                float y = j / Frequency + startingYOffset;
                float noise = noiseGenerator.getOctaveLayeredNoise(x, y, Mathf.RoundToInt(Size / Frequency), Layers, Lacunarity, Gain);
                
                // Magnitude blends toward white: at 1 the raw noise is used, at 0 every pixel is
                // 1; magnitude 0.5 and noise 0.4 give 0.5 + 0.2 = 0.7, clamped to 0..1 and written
                // to all three channels.
                color.r = Mathf.Clamp01((1-NoiseMagnitude) + noise * NoiseMagnitude);
                color.g = Mathf.Clamp01((1-NoiseMagnitude) + noise * NoiseMagnitude);
                color.b = Mathf.Clamp01((1-NoiseMagnitude) + noise * NoiseMagnitude);
                color.a = 1f;
                
                texture.SetPixel(i, j, color);
            }
        }
        // Apply uploads the SetPixel changes; without it the material would show stale texture
        // data.
        texture.Apply();
        return texture;
    }

    // Called by UI Control Panel.  
    public void OnGenerateClicked()
    {
        startingXOffset = UnityEngine.Random.Range(0, 10);
        startingYOffset = UnityEngine.Random.Range(0, 10);

        noiseTexture = generateTexture();
        mainMaterial.SetTexture("_MainTex", noiseTexture);
    }

    public void OnSaveClicked()
    {
        byte[] bytes = noiseTexture.EncodeToJPG();
        // Path begins with a slash so it joins directly onto Application.dataPath.
        File.WriteAllBytes(Application.dataPath + Path + Filename, bytes);
    }
}

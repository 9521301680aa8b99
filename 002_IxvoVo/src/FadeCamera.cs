using Assets.IxvoVo.Scripts.Camera;
using UnityEngine;

public class FadeCamera : MonoBehaviour
{
    [Range(0.0f, 1.0f)]
    public float opacity;
    public Color color = Color.black;
    public Shader FadeCameraShader;
    Material material;

    float startTime;
    float startOpacity;
    /// <summary>
    /// Only 0 or 1; the callback branch reads 1 as faded out and anything else as faded in.
    /// </summary>
    int endOpacity;

    float duration;
    bool isFading;
    CameraCallbackObject cameraCallback;
    bool isMain;

    // method to start fading camera in (transition from black to normal)
    public void fadeIn(float duration = 1f)
    {
        this.duration = duration;
        startTime = Time.time;
        startOpacity = opacity;
        endOpacity = 0;
        isFading = true;

    }

    // method to start fading camera out (transition from normal to black)
    public void fadeOut(float duration = 1f)
    {
        this.duration = duration;
        startTime = Time.time;
        startOpacity = opacity;
        endOpacity = 1;
        isFading = true;
    }

    void Awake()
    {
        Debug.Log(gameObject.name + " awake. 1 of 2");
        material = new Material(Shader.Find("Hidden/FadeCamera"));
        Debug.Log(gameObject.name + " awake. 2 of 2");
    }

    // this callback is invoked after the scene for this camera has been drawn
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        bool finished = false;

        // check if our fading effect must be applied
        if (isFading && duration > 0)
        {
            // just do some math...
            float t = (Time.time - startTime) / duration;
            opacity = Mathf.Lerp(startOpacity, endOpacity, t);
            // Mathf.Lerp clamps t to 0..1, so once duration has passed opacity equals endOpacity
            // exactly and the fade stops; the float comparison relies on that clamp.
            isFading = opacity != endOpacity;

            if (!isFading)
            {
                finished = true;
            }
        }

        if(cameraCallback != null)
        {
            if(finished)
            {
                if(endOpacity == 1)
                {
                    cameraCallback.notifyFadedOut(isMain);
                }
                else
                {
                    cameraCallback.notifyFadedIn();
                    // The callback is cleared only after a fade-in, so the same listener stays
                    // registered through a fade-out and hears the later fade-in too.
                    cameraCallback = null;
                }
            }
        }

        // At zero opacity the shader pass is skipped and the frame is copied unchanged.
        if (opacity == 0)
        {
            // just copy the render result from source into the destination
            Graphics.Blit(source, destination);
        }
        else
        {
            // use the shader (material) to copy the render result from source to destination using fading
            material.color = color;
            material.SetFloat("_opacity", opacity);

            Graphics.Blit(source, destination, material);
        }
    }

    // Use this for initialization
    void Start()
    {

        Debug.Log(gameObject.name + " started.");
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void notifyWhenFinished(CameraCallbackObject cb, bool isMain)
    {
        this.isMain = isMain;
        // A listener already registered is kept and cb is dropped, while isMain is still
        // overwritten by the newer call.
        if (cameraCallback == null)
        {
            cameraCallback = cb;
        }
    }
}

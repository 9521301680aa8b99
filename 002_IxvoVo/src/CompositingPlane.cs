using UnityEngine;

public class CompositingPlane : MonoBehaviour {
    public bool changeScale = true;
    /// <summary>
    /// Static, so all planes share one camera stream and it is opened only once.
    /// </summary>
    private static WebCamTexture cameraTexture = null;

    public static WebCamTexture GetCameraTexture() {
      return cameraTexture;
    }

    // Use this for initialization
    void Start() {
      Debug.Log(gameObject.name + " started.");
    }

    // Used to set the plane's material texture, and the gamma/color correction value
    void SetMainTex(Texture tex, float gamma) {
      Renderer r = GetComponent<Renderer>();
      if (r != null) {
        r.material.SetTexture("_MainTex", tex);
        r.material.SetFloat("_Gamma", gamma);
      }
    }

    public static Texture2D BackplateTexture { get; set; }
    public bool forceUseCameraTexture = false;

    private Texture2D oldBackplateTexture = null;

    // Start Camera Feed (OBS Virtual Cam or XSplit)
    private bool started = false;
    public void StartWebCamTexture() {
      if (cameraTexture == null) {
        // Does this device have a virtual camera? Use the webcamname we get from it
        WebCamDevice[] devices = WebCamTexture.devices;
        // If no device is named XSplitBroadcaster, the name stays empty and the default camera is
        // opened.
        string webCamName = "";
        for (int i = 0; i < devices.Length; i++) {
          Debug.Log("Device:" + devices[i].name);
          if (devices[i].name.Equals("XSplitBroadcaster"))
            webCamName = devices[i].name;
        }

        cameraTexture = new WebCamTexture(webCamName, 1920, 1080, 60);
        cameraTexture.Play();
      }

      // No custom green screen, or we want to use the projected camera image instead of the backplate
      if (BackplateTexture == null || forceUseCameraTexture) {
        // The live feed gets a gamma of 2.2 and an uploaded backplate gets 1.0.
        SetMainTex(cameraTexture, 2.2f);
      } else {
        // Green Screen
        SetMainTex(BackplateTexture, 1.0f);
      }
    }

  // Update is called once per frame
  void Update() {
      // On re-upload of greenscreen
      if (BackplateTexture != oldBackplateTexture && !forceUseCameraTexture) {
        SetMainTex(BackplateTexture, 1.0f);
        oldBackplateTexture = BackplateTexture;
      }

      if (IxvoVo.Settings.doCompositing) {
        // The camera starts only the first time compositing is enabled.
        if (!started) {
          started = true;
          StartWebCamTexture();
        }

        if (changeScale) {
          var scale = gameObject.transform.localScale;
          scale.y = 1.0f;
          // Matches the plane's width to the screen's aspect ratio, for example 1920x1080 gives
          // 1.78 by 1.
          scale.x = Screen.width / (float)Screen.height;

          gameObject.transform.localScale = scale;
        }
      }
  }
}

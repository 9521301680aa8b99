/*
 * Renders a thumbnail through the attached camera and hands the camera's target texture to a
 * callback once, at least 0.1 seconds after the request. CaptureTexture stores the callback and
 * arms a pending flag, and OnPostRender fires the callback after the delay and clears the flag.
 * Around each render of this camera the player root is deactivated, along with the ICE entities
 * root when hideIceGeometry is set, and both are reactivated afterwards.
 */
using IxvoVo;
using UnityEngine;

public class ThumbnailCamera : MonoBehaviour
{
    public delegate void TextureReceiver(RenderTexture texture);

    private Camera renderCamera;
    private bool textureCaptureIsPending;
    private TextureReceiver mCallback;
    private bool hideIceGeometry;
    private float SCREENSHOT_DELAY = 0.1f;

    private float captureTime;

    internal void setHideIceGeometry(bool hideIceGeometry)
    {
        this.hideIceGeometry = hideIceGeometry;
    }

    // Use this for initialization
    void Start()
    {
        renderCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// Only one capture can be pending at a time; a second request is logged and dropped.
    /// </summary>
    public void CaptureTexture(TextureReceiver callback)
    {
        if (textureCaptureIsPending)
        {
            Debug.LogError("You cannot capture another texture until the first one has finished");
            return;
        }

        textureCaptureIsPending = true;
        captureTime = Time.time + SCREENSHOT_DELAY;
        mCallback = callback;
    }

    private void OnPreRender()
    {
        if (hideIceGeometry)
        {
            EntityManager.Instance.getIceEntitiesRootObject().SetActive(false);
            EntityManager.Instance.getIcePlayersRootObject().SetActive(false);
        }
    }


    void LateUpdate()
    {
        // Temp workaround to not draw unpartymode avatar in screenshots
        EntityManager.Instance.getIcePlayersRootObject().SetActive(false);
    }

    private void OnPostRender()
    {
        if (textureCaptureIsPending && Time.time > captureTime)
        {
            mCallback(renderCamera.targetTexture);
            textureCaptureIsPending = false;
        }

        EntityManager.Instance.getIcePlayersRootObject().SetActive(true);
        if (hideIceGeometry)
        {
            EntityManager.Instance.getIceEntitiesRootObject().SetActive(true);
        }
    }
}

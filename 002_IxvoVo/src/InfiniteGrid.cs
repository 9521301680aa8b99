/*
 * Ground grid that follows the main camera horizontally at a fixed height and fades through a
 * material value. Its effective visibility combines the requested flag with connection, client
 * type and scape conditions, and reaches the material only when SetGridVisible or
 * updateGridVisibility runs.
 */
using UnityEngine;

public class InfiniteGrid : MonoBehaviour
{
    public float offsetY = -1f;
    private bool _isVisible;
    public bool IsVisible
    {
        get
        {
            // True only when requested, connected directly, in the normal 3D client, and with
            // scapes off, no scape loaded, or the scape named "Empty".
            return _isVisible && IxvoVo.Settings.connectDirectlyToICE && (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D) && (!IxvoVo.EntityManager.Instance.iceScapesEnabled || IxvoVo.ICEscapesManager.Instance.currentIceScape == null || IxvoVo.ICEscapesManager.Instance.currentIceScape.name.Equals("Empty"));
        }
        set
        {
            _isVisible = value;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        GameObject xrCamera = ClientChooser.getMainCamera();
        if(xrCamera != null) {
            Vector3 localPos = xrCamera.transform.position; 
            localPos.y = offsetY; 
            gameObject.transform.position = localPos;
        }
    }

    public void SetGridVisible(bool visible) {
        IsVisible = visible;
        updateGridVisibility();
    }

    internal void updateGridVisibility() {
        gameObject.GetComponent<Renderer>().material.SetFloat("_AlphaMask", (IsVisible) ? 0.03f : 1f);
    }
}

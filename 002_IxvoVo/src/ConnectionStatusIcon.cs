/*
 * Swaps the connection status image to match ConnectionManager's state. The change event only
 * stores the new state, and Update applies it to the sprite on the next frame.
 */
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class ConnectionStatusIcon : MonoBehaviour
{
    public Sprite ConnectingSprite;
    public Sprite ConnectedSprite;
    public Sprite DisconnectedSprite;
    public Image Target;

    /// <summary>
    /// Nullable so that null can mean no pending change. Several events within one frame collapse
    /// into the last state.
    /// </summary>
    ConnectionState? newConnectionState;

    void Start()
    {
        ConnectionManager.Instance.ConnectionStateChanged += SetConnectionState;
        // Seeds the icon with the current state, passed as both old and new, so it is correct
        // before any change event fires.
        SetConnectionState(
            ConnectionManager.Instance.State,
            ConnectionManager.Instance.State,
            ConnectionStateChangeSource.INITIALIZATION);
    }

    void Update()
    {
        if (newConnectionState != null)
        {
            if (newConnectionState == ConnectionState.DISCONNECTED)
            {
                Target.sprite = DisconnectedSprite;
            }
            if (newConnectionState == ConnectionState.CONNECTING)
            {
                Target.sprite = ConnectingSprite;
            }
            if (newConnectionState == ConnectionState.CONNECTED)
            {
                Target.sprite = ConnectedSprite;
            }
            // CONNECTED_OBO shows the disconnected sprite as well.
            if (newConnectionState == ConnectionState.CONNECTED_OBO)
            {
                Target.sprite = DisconnectedSprite;
            }
            newConnectionState = null;
        }
    }

    public void SetConnectionState(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource disconnectionSource = ConnectionStateChangeSource.UNDEFINED)
    {
        newConnectionState = newState;
    }
}

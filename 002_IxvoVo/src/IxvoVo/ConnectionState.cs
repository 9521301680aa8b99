/*
 * Connection states, the reasons a state can change, and a delegate that reports the old state,
 * the new state and the reason in one call.
 */
namespace IxvoVo
{
    public enum ConnectionState
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
        CONNECTED_OBO
    }

    /// <summary>
    /// UNDEFINED is ordinal 0, so an uninitialized source reads as UNDEFINED.
    /// </summary>
    public enum ConnectionStateChangeSource
    {
        UNDEFINED,
        INITIALIZATION,
        TIMEOUT,
        CRASHED,
        USER,
        KICKED,
        INVALID_PIN,
        CONNECTION_FAILED,
        LOCK_NOT_ACQUIRED,
        INVALID_LAYOUT,
        ILLEGAL_OPERATION,
        CUSTOM_REASON
    }

    public delegate void ConnectionStateChange(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource disconnectionSource);
}

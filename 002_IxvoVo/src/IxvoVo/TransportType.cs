/*
 * Transport choices SOCKET = 0, the default value, and WEB_SOCKET = 1.
 */
namespace IxvoVo
{
    public enum TransportType
    {
        SOCKET,
        WEB_SOCKET
    }
}

// Stand-in for the Bluetooth LE hardware plugin (global namespace): there is no Bluetooth adapter, so
// initializing reports an error, no peripheral is ever found, and stop requests complete at once.
using System;
using UnityEngine;

public class BluetoothDeviceScript : MonoBehaviour { }

public static class BluetoothLEHardwareInterface
{
    public enum CBCharacteristicProperties { CBCharacteristicPropertyRead = 0x02 }
    public enum CBAttributePermissions { CBAttributePermissionsReadable = 0x01 }

    public static void Log(string message) { Debug.Log(message); }
    public static void BluetoothEnable(bool enable) { }

    /// <summary>
    /// Returns null and never calls action or peripheralAction, unlike the plugin, which adds a
    /// BluetoothDeviceScript receiver to the scene and returns it, so callers here get no device
    /// script.
    /// </summary>
    public static BluetoothDeviceScript Initialize(bool asCentral, bool asPeripheral, Action action, Action peripheralAction, Action<string> errorAction)
    {
        errorAction?.Invoke("Bluetooth LE not available");
        return null;
    }

    public static void DeInitialize(Action action) { action?.Invoke(); }
    public static void PeripheralName(string newName) { }
    public static void CreateCharacteristic(string uuid, CBCharacteristicProperties properties, CBAttributePermissions permissions, byte[] data, int length, Action<string, byte[]> action) { }
    public static void CreateService(string uuid, bool primary, Action<string> action) { }
    public static void StartAdvertising(Action action) { }
    public static void StopAdvertising(Action action) { action?.Invoke(); }
    public static void StopScan() { }
    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action, Action<string, string, int, byte[]> actionAdvertisingInfo, bool rssiOnly, bool clearPeripheralList, int recordType) { }
}

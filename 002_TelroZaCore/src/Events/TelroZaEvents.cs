/*
 * Static classes act as global event hubs for tyre-tread scanning, communication, Wi-Fi,
 * connection and Bluetooth state. A publisher invokes a public static Action field, and
 * subscribers attach with +=. These are plain fields, not events, so any code can invoke them or
 * replace every subscriber at once with =. Invoking one that has no subscriber throws
 * NullReferenceException, so ?.Invoke is needed.
 */
using System;
using System.Collections.Generic;

namespace TelroZa.Core.Events
{
    public static class TyreTreadEvent
    {
        public static Action<Models.TyreScanSettings> TyreScanSettings;
        public static Action<Models.TyreTreadHandheldData> TyreScanRequestHandheld;
        public static Action<Models.TyreTreadHandheldData> TyreScanCompletedHandheld;
        public static Action<List<Models.TyreTreadDataAutomaticModelHandheld>> TyreScanAutomaticCompletedHandheld; 
        public static Action TyreScanCancledHandheld;
        public static Action<byte[]> DataFromHandheldSigmaVision;
        public static Action<Models.TyreTreadHandheldData> UpdateTyreModelHandheld;

        /// <summary>
        /// Carries an int, unlike the handheld scan request, which carries a data model.
        /// </summary>
        public static Action<int> TyreScanRequestInGround;
        public static Action<Models.TyreTreadInGroundData> TyreScanCompletedInGround;
        public static Action TyreScanCancledInGround;
        public static Action<byte[]> NotifyPollForTyreMaskInGround;
        public static Action<byte[]> DataFromIngroundScanner;
    }

    public static class CommunicationEvent
    {
        public static Action BrakeTesterGranted;
        public static Action BrakeTestConnected;
        public static Action ConcurrentDevicesExeeded;
    }

    public static class WiFiEvent
    {
        public static Action<bool> WiFiStateChanged;
        public static Action<bool> WiFiStateLockedToRouterChanged;
    }

    public static class ConnectionEvent
    {
        public static Action ConnectionStatusChanged;
        public static Action UpdateWiFiIcon;
        public static Action<bool> BlinkWiFiIconChanged;
    }
    public static class BluetoothEvent
    {
        public static Action<bool> BluetoothStateChanged;
    }
}

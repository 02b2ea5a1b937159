/*
 * Opens the AutoLight meter as a Bluetooth connection through the IAutoLight service. Measurement
 * lists that the service returns are passed to the base class's Receive. A failed connect attempt
 * only clears the fast-check flag, while the overall connected state stays set once any attempt
 * has succeeded.
 */
using System;

using System.Collections.Generic;




using System.Threading.Tasks;

using CommonServiceLocator;

using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Services;

using TelroZa.Core.Services.Interfaces;


namespace TelroZa.Core.Communication
{
    /// <summary>
    /// Bluetooth communication via AutoLight
    /// </summary>
    public class ConnAutoLight : BluetoothBase
    {
        private IAutoLight autoLightService;
        /// <summary>
        /// The meter is the paired device whose name contains "AutoLight"; Connect(name) may name
        /// another.
        /// </summary>
        public ConnAutoLight(IAutoLight autoLightService) : base("AutoLight")
        {
            this.autoLightService = autoLightService;
            // Turns off the base request timer for this connection.
            this.UseRequestTimer = false;
        }


        #region Connection Interface Implement
        public override async Task<bool> Connect(string name)
        {
            bool connected = false;

            // The base connect runs before the service connect and before any device name change.
            await base.Connect();

            try
            {
                // An empty name keeps the current device name.
                if (name != "" && name != DeviceName)
                {
                    DeviceName = name;
                }

                // OnDataCallback is registered here, so data only flows after a successful call.
                // Any exception counts as not connected.
                connected = autoLightService.Connect(DeviceName, OnDataCallback);
            }
            catch (Exception)
            {
                connected = false;
            }
            FCConnected = connected;
            // The OR keeps an earlier successful connection marked as connected.
            Connected |= connected;
            return connected;
        }


        public override void Disconnect()
        {
            // Connected is cleared before the base disconnect runs.
            Connected = false;
            base.Disconnect();
        }
        #endregion

        public void OnDataCallback(IList<int> opacityMeasurements)
        {
            Receive(opacityMeasurements); // Call bluetooth's receive
        }
    }
}

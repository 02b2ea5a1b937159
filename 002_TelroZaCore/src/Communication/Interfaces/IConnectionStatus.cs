using System;

namespace TelroZa.Core.Communication.Interfaces
{
    /// <summary>
    /// Inraestructure class to show connection status
    /// </summary>
    public interface IConnectionStatus
    {
        /// <summary>
        /// When Telroza is connected this returns true
        /// </summary>
        bool FCConnected { get; }

        /// <summary>
        /// When WiFi is connected this return true
        /// </summary>
        bool WiFiConnected { get; }

        /// <summary>
        /// Event raised when a conenction status has changed
        /// </summary>
        EventHandler<EventArgs> OnConnectionStatusChanged { get; set; }

        /// <summary>
        /// Setter for enabling sending totals to TelroZa
        /// </summary>
        bool Enabled { get; set; }
    }
}

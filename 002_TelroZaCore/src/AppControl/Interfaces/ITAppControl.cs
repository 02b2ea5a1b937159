using TelroZa.Core.Braketest;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Settings;
using TelroZa.Core.VisualInspection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TelroZa.Core.AppControl.Interfaces
{
    /// <summary>
    /// This is a list of PDAx60 <b>Only</b> callbacks
    /// </summary>
    public interface ITAppControl
    {
        ITAppStatus AppStatus { get; set; }
        string AppVersion { get;  }
        /// <summary>
        /// The properties below are shared state; most are settable through this interface.
        /// </summary>
        TestSuite AvailableTests { get; set; }
        ICommunicationHost CommHost { get; set; }
        IConnectionStatus ConnectionStatus { get; set; }
        Operator CurrentOperator { get; set; }
        ProductsDef CurrentProduct { get; set; }
        TCurrentTest CurrentTest { get; set; }
        bool DatabaseLoaded { get; }
        bool AnonymousMode { get; }
        bool RBTMode { get; }
        bool StandAloneMode { get; }
        bool DemoMode { get; }
        /// <summary>
        /// Device, Platform and the mode flags are read-only.
        /// </summary>
        DeviceType Device { get; }
        ICoreDispatcher CoreDispatcher { get;  }
        string PDAVersion { get; }
        PlatformType Platform { get; }
        IEnumerable<ProductsDef> ProductList { get; set; }
        TQueue Queue { get; set; }
        /// <summary>
        /// Queue entries keyed by string.
        /// </summary>
        Dictionary<string,  QueueObject> QueueArray { get; set; }
        TSettings Settings { get; set; }
        IConnectionUDP UDP { get; set; }
        IEnumerable<Operator> UserList { get; set; }
        bool UserLoggedIn { get; set; }
        bool ValidLicense { get; set; }
        TVisualInspection VisualInspection { get; set; }
        X010BraketestBase X010 { get; set; }
        X200BraketestBase X200 { get; set; }

        /// <summary>
        /// Close takes no arguments and returns nothing.
        /// </summary>
        void Close();
        /// <summary>
        /// Attemts to connect to WiFi end PC (with WiFiTablet) using IP and Netmask
        /// </summary>
        Task ConnectToPC();
        /// <summary>
        /// This function must be called at the end of PageLoginManager.Initialization()
        /// </summary>
        void InitialisationCompleted();

        void SettingsOnBrakeTesterSettingsChanged();

        /// <summary>
        /// TSettings calls this method when changes occur on Bluetooth connection
        /// </summary>
        void OnBluetoothConnectionStatusChanged(bool connected);

        /// <summary>
        /// Mothod called when WiFi connection is lost
        /// </summary>
        void OnConnectionLost(bool networkExist);
        void OnConnectionStatusChanged(CommunicationBase sender, bool? connected);
        event OperatorChangedEventHandler OperatorChanged;
        event PropertyChangedEventHandler PropertyChanged;
        void RefreshQueue();
        Task UpdateAvailableTesters();
        /// <summary>
        /// Data is passed as a string together with the brake system it belongs to.
        /// </summary>
        void UploadBraketestData(BrakeSystemIdentifier brakeSystem, string data);
        IEnumerable<Lane> LaneList { get;  }
    }
}

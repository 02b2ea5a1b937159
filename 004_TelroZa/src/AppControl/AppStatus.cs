/*
 * Holds the connection and session state that pages bind to, and turns connection levels into icon
 * file names. AppStatus tracks Wi-Fi and a second link whose icon shows either Bluetooth or Moxa
 * images, with the image set chosen on each call by the protocol passed in. TAppStatus adds test,
 * operator and layout details. Most setters go through SetProperty so bound views are notified,
 * while the level fields and several auto-properties change without notification. Some TAppStatus
 * getters read live from CoreControl.appControl instead of from stored fields, so their values can
 * change without any notification from this class.
 */
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Enums;
using TelroZa.Core.Helpers;
using System;
using Xamarin.Forms;

namespace TelroZa.AppControl
{
    public class AppStatus : NotifiableViewModel, IAppStatus
    {
        /// <summary>
        /// Starts as the image the closed level maps to, so the icon is valid before any level is
        /// set.
        /// </summary>
        private string wiFiIcon = "WifiClosed.png";
        private string bluetoothIcon = "BluetoothClosed.png";
        /// <summary>
        /// Both level fields are written directly and raise no change notification; only the icon
        /// properties notify.
        /// </summary>
        ConnectionStatusLevel wiFiConnectionLevel;
        /// <summary>
        /// Shared by the Bluetooth and MoxaTCP protocols; the protocol of the latest call decides
        /// which image set shows this level.
        /// </summary>
        ConnectionStatusLevel bluetoothConnectionLevel;            
        bool fcConnected;
        bool wifiConnected;

        public bool? BluetoothConnected { get; set; }

        public bool WiFiEnabled { get; set; }

        public bool FCConnected
        {
            get => fcConnected; 
            set => SetProperty(ref fcConnected, value);
        }

        public bool WiFiConnected
        {
            get => wifiConnected;
            set 
            { 
                SetProperty(ref wifiConnected, value);
                SetProperty(ref wifiConnected, value);
            }
        }

        public ConnectionStatusLevel WiFiConnectionLevel
        {
            get => wiFiConnectionLevel;
            set
            {
                // Stored before the switch, so a level outside the four cases is kept but leaves
                // WiFiIcon as it was.
                wiFiConnectionLevel = value;
                switch (value)
                {
                    case (ConnectionStatusLevel.closed): WiFiIcon = "WifiClosed.png"; break;
                    case (ConnectionStatusLevel.failed): WiFiIcon = "WiFiFailed.png"; break;
                    case (ConnectionStatusLevel.open): WiFiIcon = "WiFiOpen.png"; break;
                    case (ConnectionStatusLevel.receiving): WiFiIcon = "WiFiReceiving.png"; break;
                }
            }
        }

        public string WiFiIcon
        {
            get => wiFiIcon;
            set => SetProperty(ref wiFiIcon, value);
        }

        public string BluetoothIcon
        {
            get => bluetoothIcon;
            set => SetProperty(ref bluetoothIcon, value);
        }
               
        public void SetBluetoothConnectionLevel(ConnectionProtocol protocol, ConnectionStatusLevel level)
        {
            // Prevent a Closed to Failed change 
            if ((protocol == ConnectionProtocol.Bluetooth) && (level == ConnectionStatusLevel.failed) && (bluetoothConnectionLevel == ConnectionStatusLevel.closed))
                return;

            // The guard above applies only to the Bluetooth protocol, so a MoxaTCP failed that
            // follows closed is stored. Example: the level is closed and a Bluetooth failed
            // arrives, so nothing changes and the icon stays BluetoothClosed.png; Bluetooth open
            // followed by failed does show the failed image.
            bluetoothConnectionLevel = level;
            // Must follow the assignment above, because the icon is picked from the stored level
            // rather than from the argument.
            SetBluetoothIcon(protocol);
        }

        /// <summary>
        /// Protocols other than Bluetooth and MoxaTCP leave the icon unchanged although the
        /// level was already stored.
        /// </summary>
        private void SetBluetoothIcon(ConnectionProtocol protocol)
        {
            if (protocol == ConnectionProtocol.Bluetooth)
            {
                switch (bluetoothConnectionLevel)
                {
                    case (ConnectionStatusLevel.closed): BluetoothIcon = "BluetoothClosed.png"; break;
                    case (ConnectionStatusLevel.failed): BluetoothIcon = "BluetoothFailed.png"; break;
                    case (ConnectionStatusLevel.open): BluetoothIcon = "BluetoothOpen.png"; break;
                    case (ConnectionStatusLevel.receiving): BluetoothIcon = "BluetoothReceiving.png"; break;
                }
                return;
            }
            if (protocol == ConnectionProtocol.MoxaTCP) 
            {
                switch (bluetoothConnectionLevel)
                {
                    case (ConnectionStatusLevel.closed): BluetoothIcon = "MoxaGray.png"; break;
                    case (ConnectionStatusLevel.failed): BluetoothIcon = "MoxaRed.png"; break;
                    case (ConnectionStatusLevel.open): BluetoothIcon = "MoxaYellow.png"; break;
                    case (ConnectionStatusLevel.receiving): BluetoothIcon = "MoxaBlue.png"; break;
                }
                return;
            }
        }
    }

    public class TAppStatus : AppStatus, ITAppStatus
    {        
        private string regNo = "";
        private string testType = "";
        private string userLoggedIn = null;
        private int infoHeight = 100;
        bool irCommandSent = false;
        /// <summary>
        /// MinValue means no command has been sent yet; only assigning true updates this time.
        /// </summary>
        DateTime irCommandSentTime = DateTime.MinValue;
        public ITColorTheme ColorTheme { get; set; }

        public int InfoHeight
        {
            get => infoHeight;
            set => SetProperty(ref infoHeight, value);
        }

        public bool IRCommandSent
        {
            get
            {
                // The flag expires 400 ms after the last true assignment, and the first read after
                // that point clears the field without raising a notification. Example: set true at
                // time T, a read at T+300 ms gives true, a read at T+500 ms gives false, and later
                // reads stay false until it is set true again.
                irCommandSent = (irCommandSent && (DateTime.Compare(irCommandSentTime.AddMilliseconds(400), DateTime.Now) > 0));
                return irCommandSent;
            }
            set
            {
                if (value)
                    irCommandSentTime = DateTime.Now;
                // The change notification is raised for the name passed here, not for this
                // property's own name.
                SetProperty(ref irCommandSent, value, "WiFiConnectedColour");
            }
        }

        public bool IsRootPage { get; set; }
        
        public bool LanRequired
        {
            // False only when the app is in RBT mode and the settings restrict testers to
            // Bluetooth; if either is off, LAN is required. This reads appControl's mode, not the
            // RBTMode property of this class.
            get => !CoreControl.appControl.RBTMode ||
                           !CoreControl.appControl.Settings.BluetoothTestersOnly;
        }

        public bool RBTMode
        {
            get
            {
                // Always false here, whatever appControl.RBTMode holds.
                return false;
            }
        }

        public string RegNo
        {
            get => regNo;
            set => SetProperty(ref regNo, value);
        }

        public string TestType
        {
            get => testType;
            set => SetProperty(ref testType, value);
        }

        public string UserLoggedIn
        {
            // With no operator, or one whose text is blank, the stored value is ignored: RBT mode
            // shows an empty string and any other mode shows the translated _Login text. Once an
            // operator is set, the last assigned value is returned, and it may still be null.
            get => string.IsNullOrWhiteSpace(CoreControl.appControl.CurrentOperator?.ToString()) ?
                            (CoreControl.appControl.RBTMode ? "" : LanguageManager.Translate("_Login", "")) : userLoggedIn;
            set => SetProperty(ref userLoggedIn, value);
        }

        public bool VehicleSelected
        {
            // A missing current test is treated as the empty GUID, so this reads false when no
            // test is set.
            get => (CoreControl.appControl.CurrentTest?.GUID ?? MyVar.EmptyGuid) != MyVar.EmptyGuid;
        }
    }
}

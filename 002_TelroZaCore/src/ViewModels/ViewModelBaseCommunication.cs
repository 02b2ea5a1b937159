/*
 * Gives page view models a shared connection-status layer: Wi-Fi and Bluetooth icon properties,
 * commands that open the matching settings screens, and an AutoCollected flag. The Communication
 * and AppStatus objects come from CoreControl.appControl unless a subclass assigns its own. The
 * constructor subscribes each instance to static ConnectionEvent notifications.
 * OnConnectionStatusChanged turns a sender's connection state into a status level on AppStatus,
 * then raises ConnectionStatusChanged, whose handler re-reads the icons from AppStatus. A static
 * flag shared by all instances drives a self-rescheduling loop that animates the Wi-Fi icon while
 * blinking is on.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Events;
using TelroZa.Core.Helpers;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using CommonServiceLocator;
using System.Windows.Input;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels
{
    public abstract class ViewModelBaseCommunication : ViewModelBase
    {
        private static bool onlyShowOnce = false;
        bool autoCollected;

        protected ISettingsMenuHandler settingsMenuHandler;
        private const string wifiPassword = "WIFI_PASSWORD_PLACEHOLDER";

        private string bluetoothIcon;

        public ICommand WifiIconPressedCommand { get; set; }
        public ICommand BluetoothIconPressedCommand { get; set; }

        string wiFiIcon;
        bool wiFiIconVisible;
        bool enableWiFiIconBlink;

        private IPermissionService permissionService;

        public bool IsHostDependent => !CoreControl.appControl.StandAloneMode;
        /// <summary>
        /// Static, so one blink state is shared by every instance. It decides whether the animation
        /// loop keeps rescheduling itself and whether status changes may overwrite the Wi-Fi icon.
        /// </summary>
        private static bool blinkWiFiIconEnabled = false;

        protected CommunicationBase Communication
        {
            get
            {
                // Falls back to the current test slot's communication while no value has been
                // assigned, and assigning null restores the fallback. Any null link in that chain
                // yields null.
                if (communication == null)
                    return CoreControl.appControl?.CurrentTestSlot?.Test?.Communication;
                else
                    return communication;
            }
            set { communication = value; }
        }

        protected IAppStatus AppStatus
        {
            get
            {
                // Same rule as Communication: an explicitly assigned status wins, otherwise the
                // app-wide status is used.
                if (appStatus == null)
                    return CoreControl.appControl?.AppStatus;
                else
                    return appStatus;
            }
            set { appStatus = value; }
        }

        private CommunicationBase communication;
        private IAppStatus appStatus;

        public virtual string BluetoothIcon
        {
            // Bluetooth and MoxaTCP show the icon when AppStatus is available.
            get =>
                (AppStatus != null && ((this.Communication?.Connection?.Protocol == ConnectionProtocol.Bluetooth)
                || (this.Communication?.Connection?.Protocol == ConnectionProtocol.MoxaTCP)))
                ? AppStatus.BluetoothIcon
                : string.Empty;
            // The getter ignores the backing field and reads AppStatus or returns empty, so
            // assigning here serves to pass the value through SetProperty for change notification.
            set => SetProperty(ref bluetoothIcon, value, nameof(BluetoothIcon));
        }

        public string WiFiIcon
        {
            get =>
                AppStatus == null ? string.Empty : AppStatus.WiFiIcon;

            // Writes through to AppStatus first so the getter returns the new value. Unlike the
            // getter, this needs a non-null AppStatus.
            set { AppStatus.WiFiIcon = value; SetProperty(ref wiFiIcon, value, nameof(WiFiIcon)); }
        }
        public bool AutoCollected
        {
            // Read through the virtual getAutoCollected so subclasses can supply the value, while
            // the setter still compares against the local field.
            get => getAutoCollected();
            set
            {
                if (autoCollected != value)
                {
                    // IsEditable is notified as well, so bindings on it refresh together with this
                    // flag.
                    SetProperty(ref autoCollected, value, nameof(AutoCollected), nameof(IsEditable));
                }
            }
        }


        protected ViewModelBaseCommunication(ISettingsMenuHandler settingsMenuHandler)
        {
            this.settingsMenuHandler = settingsMenuHandler;
            permissionService = ServiceLocator.Current.GetInstance<IPermissionService>();
            // Each instance subscribes to the shared static events, so every live view model
            // reacts to the same notification.
            ConnectionEvent.ConnectionStatusChanged += ConnectionStatusChanged;
            ConnectionEvent.BlinkWiFiIconChanged += BlinkWiFiIconChanged;
            ConnectionEvent.UpdateWiFiIcon += UpdateWiFiIcon;
            WifiIconPressedCommand = new RelayCommand(WifiIconPressed, WifiCanExecute);
            BluetoothIconPressedCommand = new RelayCommand(BluetoothIconPressed, BluetoothExecute);
            // Bluetooth adapter state is only followed directly when no app control exists at
            // construction time.
            if (CoreControl.appControl == null)
                BluetoothEvent.BluetoothStateChanged += BluetoothStateChanged;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // The permission check runs only when the page was pushed, not when it is returned to,
            // and only for Bluetooth connections.
            if (LastAction == NavigatorAction.push)
            {
                if (this.Communication?.Connection.Protocol == ConnectionProtocol.Bluetooth)
                    CheckForBluetoothAccess();
            }
        }

        private async Task<bool> CheckForBluetoothAccess()
        {
            bool accessGranted = await permissionService.CheckAndRequestNearByPermissions();
            // If permission is granted, the connection is asked to check its resource. Otherwise
            // an alert names the permission that is needed.
            if (!accessGranted)
            {
                permissionService.PermissionsAlert("Bluetooth and nearby devices");
            }
            else
                this.Communication.Connection.CheckForResourceEnabled();
            return accessGranted;
        }

        private void BluetoothStateChanged(bool enabled)
        {
            // Mirrors the adapter state onto AppStatus, with enabled mapped to receiving and
            // disabled to closed. The raised event then refreshes the icons of all subscribed view
            // models.
            if (AppStatus != null)
            {
                AppStatus.BluetoothConnected = enabled;
                AppStatus.SetBluetoothConnectionLevel(ConnectionProtocol.Bluetooth,
                    enabled ? ConnectionStatusLevel.receiving : ConnectionStatusLevel.closed);
                ConnectionEvent.ConnectionStatusChanged?.Invoke();
            }
        }

        protected virtual bool BluetoothExecute()
        {
            return true;
        }

        protected virtual bool WifiCanExecute()
        {
            return true;
        }

        public void OnConnectionStatusChanged(CommunicationBase sender, bool? connected)
        {
            // The Wi-Fi branch runs only for a UDP sender with a non-null connected value. A UDP
            // sender reporting null falls through to the Bluetooth branch.
            if ((sender?.Connection?.Protocol == ConnectionProtocol.UDP) && connected != null)
            {
                AppStatus.WiFiConnected = sender.Connection.Connected;
                CoreControl.appControl?.EnsureDataRequested();
            }
            else
            {
                AppStatus.BluetoothConnected = connected;
                var connectionLevel = ConnectionStatusLevel.closed;
                // The level is chosen in priority order. For example, FCConnected false and
                // Connected true gives open. Both false with intention Connect gives failed. Both
                // false with any other intention stays closed.
                if (sender?.Connection != null)
                {
                    if (sender.Connection.FCConnected)
                    {
                        connectionLevel = ConnectionStatusLevel.receiving;
                    }
                    else if (sender.Connection.Connected)
                    {
                        connectionLevel = ConnectionStatusLevel.open;
                    }
                    else if (sender.Connection.Intention == ConnectionBase.ConnectIntention.Connect)
                    {
                        connectionLevel = ConnectionStatusLevel.failed;
                    }
                }
                else
                {
                    // A missing sender or connection counts as failed.
                    connectionLevel = ConnectionStatusLevel.failed;
                }

                // When the current connection implements IBluetooth, an inactive adapter forces
                // failed whatever the sender reported.
                if (this.Communication?.Connection is IBluetooth bluetooth && !bluetooth.Active)
                {
                    connectionLevel = ConnectionStatusLevel.failed;
                }

                // If sender or its connection is null, the failed level is reported for Bluetooth.
                AppStatus.SetBluetoothConnectionLevel(sender?.Connection?.Protocol ?? ConnectionProtocol.Bluetooth, connectionLevel);
            }
            // Raised on both branches. This class's own handler then copies the icons from
            // AppStatus into the bound properties.
            ConnectionEvent.ConnectionStatusChanged?.Invoke();
        }

        private void UpdateWiFiIcon()
        {
            // Maps the flags to a level and an icon. One case matches no branch: Wi-Fi enabled and
            // not connected but FCConnected. It leaves AppStatus unchanged and re-publishes the
            // current icon.
            if (!AppStatus.WiFiEnabled)
            {
                AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.closed;
                AppStatus.WiFiIcon = "WifiClosed.png";
            }
            else if (!AppStatus.WiFiConnected && !AppStatus.FCConnected)
            {
                AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.failed;
                AppStatus.WiFiIcon = "WiFiFailed.png";
            }
            else if (AppStatus.WiFiConnected && !AppStatus.FCConnected)
            {
                AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.open;
                AppStatus.WiFiIcon = "WiFiOpen.png";
            }
            else if (AppStatus.WiFiEnabled && AppStatus.WiFiConnected && AppStatus.FCConnected)
            {
                AppStatus.WiFiConnectionLevel = ConnectionStatusLevel.receiving;
                AppStatus.WiFiIcon = "WiFiReceiving.png";
            }
            WiFiIcon = AppStatus.WiFiIcon;
        }

        private void ConnectionStatusChanged()
        {
            if (AppStatus != null)
            {
                // While blinking, the animation owns the Wi-Fi icon, so status updates leave it
                // alone.
                if (!blinkWiFiIconEnabled)
                    WiFiIcon = AppStatus.WiFiIcon;
                BluetoothIcon = AppStatus.BluetoothIcon;
            }
        }

        private void BlinkWiFiIconChanged(bool Enabled)
        {
            if (Enabled)
            {
                // Because the flag is static, only the first subscriber handling the enable starts
                // the loop. The others see the flag already set and skip.
                if (!blinkWiFiIconEnabled)
                {
                    blinkWiFiIconEnabled = true;
                    // Clearing the icon first makes the loop start at SearchWiFi1.
                    WiFiIcon = string.Empty;
                    ToggelWiFiIconController();
                }
            }
            else
            {
                blinkWiFiIconEnabled = false;
                // Disabling restores the real status icon. The running loop stops at its next
                // tick, when it sees the flag cleared.
                WiFiIcon = AppStatus.WiFiIcon;
            }
        }

        private void ToggelWiFiIconController()
        {
            if (blinkWiFiIconEnabled)
            {
                var icon = string.Empty;
                // Steps through four frames in the order 1, 2, 3, 4, then back to 1. Any other
                // current value, such as a status icon, restarts at frame 1.
                switch (WiFiIcon)
                {
                    case "":
                        icon = "SearchWiFi1.png";
                        break;
                    case "SearchWiFi1.png":
                        icon = "SearchWiFi2.png";
                        break;
                    case "SearchWiFi2.png":
                        icon = "SearchWiFi3.png";
                        break;
                    case "SearchWiFi3.png":
                        icon = "SearchWiFi4.png";
                        break;
                    case "SearchWiFi4.png":
                        icon = "SearchWiFi1.png";
                        break;
                    default:
                        icon = "SearchWiFi1.png";
                        break;
                }
                WiFiIcon = icon;
                // Reschedules itself after 300 ms for as long as the flag stays set.
                System.Threading.Tasks.Task.Delay(new TimeSpan(0, 0, 0, 0, 300)).ContinueWith((res) =>
                 {
                     this.ToggelWiFiIconController();
                 });
            }
        }

        private void BluetoothIconPressed()
        {
            settingsMenuHandler.ShowBluetoothSettings();
        }
        private void WifiIconPressed()
        {
            // The constant is placed on the clipboard before the Wi-Fi settings open, and a
            // one-minute delay then clears the clipboard.
            AppControl.Clipboard.SetText(wifiPassword);
            settingsMenuHandler.ShowWiFiSettings();
            System.Threading.Tasks.Task.Delay(new TimeSpan(0, 1, 0)).ContinueWith((res) =>
            {
                AppControl.Clipboard.ClearText();
            });
        }


        /// <summary>
        /// The default returns the stored field. Overrides can compute the value instead.
        /// </summary>
        protected virtual bool getAutoCollected()
        {
            return autoCollected;
        }
    }
}

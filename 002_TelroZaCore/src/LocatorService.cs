using CommonServiceLocator;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core
{
    /// <summary>
    /// Hands out services to code that does not take them by constructor. Each one is resolved
    /// from the container through the service locator at the moment it is asked for, so the
    /// locator must be set (the bootstrapper does that) before any member is used.
    /// </summary>
    public class LocatorService
    {
        public static INavigationService Navigation => ServiceLocator.Current.GetInstance<INavigationService>();

        public static IDialogMessageService DialogMessage => ServiceLocator.Current.GetInstance<IDialogMessageService>();

        /// <summary>
        /// The Bluetooth connection, set to the named device.
        /// </summary>
        public static IBluetooth BluetoothService(string deviceName)
        {
            return ServiceLocator.Current.GetInstance<IBluetooth>().Initialize(deviceName);
        }

        /// <summary>
        /// The smoke view model. The container holds one shared instance, so the name given
        /// selects nothing.
        /// </summary>
        public static ISmokeViewModel SmokeViewModel(string name)
        {
            return ServiceLocator.Current.GetInstance<ISmokeViewModel>();
        }

        public INavigationService NavigationService()
        {
            return Navigation;
        }

        public IDialogMessageService DialogMessageService()
        {
            return DialogMessage;
        }

        /// <summary>
        /// The headlight view model. The container holds one shared instance, so the test GUID
        /// given selects nothing.
        /// </summary>
        public IHeadlightViewModel HeadlightViewModel(string testGuid)
        {
            return ServiceLocator.Current.GetInstance<IHeadlightViewModel>();
        }

        /// <summary>
        /// The UDP connection to the station.
        /// </summary>
        public IConnectionBase UDPService()
        {
            return ServiceLocator.Current.GetInstance<IConnectionUDP>();
        }
    }
}

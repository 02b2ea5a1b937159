using System.Linq;
using Autofac;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.OBD;
using TelroZa.Factories;
using Xamarin.Forms;

namespace TelroZa.Bootstrapping
{
    /// <summary>
    /// The app's bootstrapper: starts the core control in stand-alone mode and opens on the OBFCM
    /// page. Platform bootstrappers derive from it and add their modules.
    /// </summary>
    public class Bootstrapper : XFLibBootstrapper
    {
        private IContainer container;

        public Bootstrapper() : base() { }

        public Bootstrapper(Application application) : base(application) { }

        protected override void ConfigureApplication(IContainer container)
        {
            this.container = container;
            base.ConfigureApplication(container);
        }

        /// <summary>
        /// Runs once the service locator is set, which the CoreControl constructor needs, and
        /// before the OBFCM view model is built, which reads CoreControl.appControl.
        /// </summary>
        protected override Page GetMainPage(IViewFactory viewFactory)
        {
            CreateCoreControl();
            return viewFactory.Resolve<OBFCMViewModel>();
        }

        /// <summary>
        /// The OBFCM reader runs stand-alone: its titles, VIN entry and Synsdata upload are that
        /// mode's, and without complete app control the OBD view models take their status from the
        /// container. The mode is set directly, since SwitchStandAloneMode needs the test suite,
        /// which is not loaded at start.
        /// </summary>
        private void CreateCoreControl()
        {
            var coreControl = new CoreControl(container.Resolve<ILanManager>(),
                                              container.Resolve<IClipboard>(),
                                              container.Resolve<TSettings>(),
                                              container.Resolve<MessageBroker>());
            coreControl.AppStatus = container.Resolve<ITAppStatus>();
            // The Bluetooth link the test slots and the emission query take their paired testers from.
            coreControl.Bluetooth = container.Resolve<IBluetooth>();
            coreControl.StandAloneMode = true;
            coreControl.CompleteAppControl = false;
            // The OBD view models put their OBD test in the current test slot; in the full app the
            // test selection sets the slot, stand-alone nothing else does. Its tester is the known
            // OBD adapter, whose Bluetooth name the OBD link connects to.
            coreControl.CurrentTestSlot = new TestSlot(TestType.OBD);
            coreControl.CurrentTestSlot.SelectAvailableTesters(KnownBluetoothTesters.Instance.ToList());
        }
    }
}

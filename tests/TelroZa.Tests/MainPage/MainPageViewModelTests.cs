/*
 * Tests MainPageViewModel as AutofacCoreModule builds it. Navigation is replaced with a recorder,
 * and CoreControl is assembled by hand over in-memory settings and a recording ICommunicationHost
 * fake. The constructor queues two vehicles in reverse sort order, so listing and selection
 * results show the page's own ordering. Each test resolves the page and then checks its vehicle
 * list, its command states, the host calls it recorded or the navigation destinations.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.BootStrapping;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using Xunit;

namespace TelroZa.Tests.MainPage
{
    /// <summary>
    /// The main page as the container builds it (AutofacCoreModule), over a CoreControl whose
    /// station host is a recording fake.
    /// </summary>
    public class MainPageViewModelTests
    {
        private const string FirstGuid = "{11111111-1111-1111-1111-111111111111}";
        private const string SecondGuid = "{22222222-2222-2222-2222-222222222222}";

        /// <summary>
        /// Records each navigation target type in Destinations, in call order.
        /// </summary>
        private readonly RecordingNavigation navigation = new RecordingNavigation();
        /// <summary>
        /// Records each call made on the host proxy, so that CallsTo can return its arguments.
        /// </summary>
        private readonly RecordingFake<ICommunicationHost> host;
        private readonly IContainer container;
        private readonly CoreControl appControl;

        public MainPageViewModelTests()
        {
            // The container is built and set as the locator, with the recorder replacing
            // navigation.
            container = TestLocator.Set(builder =>
            {
                builder.RegisterModule<AutofacCoreModule>();
                builder.RegisterInstance(navigation).As<INavigationService>();
            });

            var hostFake = RecordingFake<ICommunicationHost>.Create();
            host = hostFake.Recorder;

            appControl = new CoreControl();
            appControl.Settings = new TSettings(new MemorySettings());
            appControl.CurrentTest = new TCurrentTest();
            appControl.QueueArray = new Dictionary<string, QueueObject>();
            appControl.AppStatus = RecordingFake<ITAppStatus>.Create().Proxy;
            appControl.CommHost = hostFake.Proxy;
            appControl.UserLoggedIn = true;
            // The queue reaches the app control through a forwarding fake wrapped around this same
            // CoreControl.
            appControl.Queue = new TQueue(ForwardingFake<ITAppControl>.For(appControl));
            // The vehicle with sort order 2 is added first, so a list in insertion order would
            // fail the ordering checks.
            appControl.Queue.QueueList.Add(Vehicle(SecondGuid, "BB 22 222", 2));
            appControl.Queue.QueueList.Add(Vehicle(FirstGuid, "AA 11 111", 1));
        }

        /// <summary>
        /// Builds a queue entry that has only its GUID and registration set, keyed by PreID.
        /// </summary>
        private static QueueObject Vehicle(string guid, string regNo, int sortOrder)
        {
            var vehicle = new QueueObject { SortOrder = sortOrder };
            vehicle.Predefined[(int)PreID.GUID] = guid;
            vehicle.Predefined[(int)PreID.RegNo] = regNo;
            return vehicle;
        }

        [Fact]
        public void OneSharedInstanceServesTheThreeRegistrations()
        {
            var mainPage = container.Resolve<MainPageViewModel>();

            // The main page, phone and test selection interfaces all resolve to the same instance.
            Assert.Same(mainPage, container.Resolve<IMainPagePhoneViewModel>());
            Assert.Same(mainPage, container.Resolve<ITestSelectionPageViewModel>());
        }

        [Fact]
        public void TheQueueIsListedBySortOrderWhenThePageIsBuilt()
        {
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();

            // The vehicle with sort order 1 comes first, even though it was added second.
            Assert.Equal(new[] { "AA 11 111", "BB 22 222" }, mainPage.Vehicles.Select(v => v.RegNo));
        }

        [Fact]
        public void RefreshAsksTheStationForTheQueue()
        {
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();

            mainPage.RefreshCommand.Execute(null);

            var request = Assert.Single(host.CallsTo(nameof(ICommunicationHost.RequestQueue)));
            // The first argument passed to RequestQueue is expected to be the byte 255.
            Assert.Equal((byte)255, request[0]);
        }

        [Fact]
        public void SelectingAVehicleMakesItCurrentAndRequestsItsTestStatus()
        {
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();
            // Before any selection, the inspection result command is disabled.
            Assert.False(mainPage.ShowInspectionResultCommand.CanExecute(null));

            mainPage.SelectedVehicle = mainPage.Vehicles.First();

            // Selection sets the queue's current object and the current test's GUID. It also sends
            // one test status request for that GUID, which enables the inspection result command.
            Assert.Same(mainPage.Vehicles.First(), appControl.Queue.CurrentQueueObject);
            Assert.Equal(FirstGuid, appControl.CurrentTest.GUID);
            var request = Assert.Single(host.CallsTo(nameof(ICommunicationHost.RequestTestStatus)));
            Assert.Equal(FirstGuid, request[0]);
            Assert.True(mainPage.ShowInspectionResultCommand.CanExecute(null));
        }

        [Fact]
        public void TheCommandsNavigateToAddVehicleAndInspectionResult()
        {
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();
            mainPage.SelectedVehicle = mainPage.Vehicles.First();

            mainPage.AddVehicleCommand.Execute(null);
            mainPage.ShowInspectionResultCommand.Execute(null);

            // The destinations are recorded as the view model interfaces, in the order the
            // commands ran.
            Assert.Equal(new[] { typeof(IAddVehicleViewModel), typeof(IInspectionResultViewModel) }, navigation.Destinations);
        }

        [Fact]
        public void DisabledControlsStopTheQueueCommands()
        {
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();

            mainPage.EnableControls(false);
            Assert.False(mainPage.AddVehicleCommand.CanExecute(null));
            Assert.False(mainPage.RefreshCommand.CanExecute(null));
            // Disabling the controls stops the queue commands but leaves demo mode available.
            Assert.True(mainPage.RunInDemoModeCommand.CanExecute(null));

            mainPage.EnableControls(true);
            Assert.True(mainPage.AddVehicleCommand.CanExecute(null));
        }

        [Fact]
        public void DemoVehiclesAreAddedToTheQueueOnceAndDiscardedAgain()
        {
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();

            mainPage.CreateDemoVehicles();
            // A second CreateDemoVehicles adds nothing: the queue holds the two real vehicles plus
            // one demo entry, which makes 3.
            mainPage.CreateDemoVehicles();
            Assert.Equal(3, mainPage.LoadQueue());
            Assert.Single(appControl.Queue.QueueList.OfType<DemoQueueObject>());

            mainPage.DiscardDemoVehicles();
            // Discarding removes only the demo entry and leaves the two real vehicles.
            Assert.Equal(2, mainPage.LoadQueue());
        }

        [Fact]
        public void TheRbtVehicleLeadsTheListInRbtMode()
        {
            // RBT mode is set before the page is resolved, so it is already in effect when the
            // list is built.
            appControl.Settings.RBTMode = true;
            var mainPage = container.Resolve<IMainPagePhoneViewModel>();

            // The RBT entry comes first, and the real vehicles follow in sort order.
            Assert.Equal(new[] { "RBT", "AA 11 111", "BB 22 222" }, mainPage.Vehicles.Select(v => v.RegNo));
        }

        [Fact]
        public void AQueueFieldTheFieldTableLacksIsSkippedWithoutShiftingTheNextField()
        {
            appControl.Queue.PreVehicle[(int)PreID.RegNo] = "V";
            // The frame is built from raw bytes, the two GUIDs, a three-byte field XYZ and then
            // the registration text. The parse must skip XYZ and still read the registration in
            // full.
            var frame = new List<byte>(new byte[6]) { 0, 0, 0, 0, 0, 1, 0, 0, 0, 2, 0, 99, 0, 65, 0, 0, 0, 0, 0, 0 };
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes(FirstGuid));
            frame.Add(1);
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes(SecondGuid));
            frame.AddRange(new byte[] { 0, 3, (byte)'X', (byte)'Y', (byte)'Z', 0, 9 });
            frame.AddRange(System.Text.Encoding.ASCII.GetBytes("CC 33 333"));

            // ReceiveQueue is awaited through Result and must report success.
            Assert.True(appControl.Queue.ReceiveQueue(frame.ToArray()).Result);

            // The registration lands on the vehicle keyed by FirstGuid with no bytes lost or
            // shifted.
            Assert.Equal("CC 33 333", appControl.QueueArray[FirstGuid].RegNo);
        }
    }
}

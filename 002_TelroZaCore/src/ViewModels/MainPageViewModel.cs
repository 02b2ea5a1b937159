using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// The start screen of the full station app: the vehicle queue, the tests of the selected
    /// vehicle, demo mode and the way to add a vehicle or see the inspection result. One shared
    /// instance serves the phone and the test-selection contracts.
    /// </summary>
    public class MainPageViewModel : ViewModelBase, IMainPagePhoneViewModel, ITestSelectionPageViewModel
    {
        private readonly INavigationService navigationService;

        private ObservableCollection<QueueObject> vehicles = new ObservableCollection<QueueObject>();
        private ObservableCollection<TestDisplay> vehicleTests = new ObservableCollection<TestDisplay>();
        private QueueObject selectedVehicle;
        private TestDisplay selectedTest;
        private bool controlsEnabled = true;

        public MainPageViewModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
            InitializeViewModel();
        }

        public ICommand AddVehicleCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand RunInDemoModeCommand { get; set; }
        public ICommand ShowInspectionResultCommand { get; set; }

        public string AddText { get; set; }
        public string DemoModeText { get; set; }
        public string InspectionResultText { get; set; }
        public string RefreshText { get; set; }
        public string SettingsText { get; set; }
        public string LoginText { get; set; }
        public string LogoutText { get; set; }
        public string TextHeader { get; set; }
        public string TextSelectionHeader { get; set; }

        public ObservableCollection<QueueObject> Vehicles
        {
            get => vehicles;
            set => SetProperty(ref vehicles, value);
        }

        public ObservableCollection<TestDisplay> VehicleTests
        {
            get => vehicleTests;
            set => SetProperty(ref vehicleTests, value);
        }

        /// <summary>
        /// Choosing a vehicle makes it the current queue entry.
        /// </summary>
        public QueueObject SelectedVehicle
        {
            get => selectedVehicle;
            set
            {
                if (SetProperty(ref selectedVehicle, value))
                    ExecuteVehicleSelectedCommand();
            }
        }

        /// <summary>
        /// Choosing a test makes its slot the current test slot.
        /// </summary>
        public TestDisplay SelectedTest
        {
            get => selectedTest;
            set
            {
                if (SetProperty(ref selectedTest, value) && AppControl != null)
                    AppControl.CurrentTestSlot = value?.Slot;
            }
        }

        /// <summary>
        /// Sets the texts and commands and lists the queue as it stands.
        /// </summary>
        public void InitializeViewModel()
        {
            TextHeader = Translate("_Vehicles");
            TextSelectionHeader = Translate("_Tests");
            AddText = Translate("_Add");
            DemoModeText = Translate("_DemoMode");
            InspectionResultText = Translate("_InspectionResult");
            RefreshText = Translate("_Refresh");
            SettingsText = Translate("_Settings");
            LoginText = Translate("_Login");
            LogoutText = Translate("_Logout");

            AddVehicleCommand = new RelayCommand(ExecuteAddVehicleCommand, () => controlsEnabled);
            RefreshCommand = new RelayCommand(RefreshQueue, () => controlsEnabled);
            ShowInspectionResultCommand = new RelayCommand(ExecuteShowInspectionResultCommand, () => controlsEnabled && SelectedVehicle != null);
            RunInDemoModeCommand = new RelayCommand(ExecuteRunInDemoModeCommand);

            LoadQueue();
            // Connected to a station, the page follows its queue and the selected vehicle's tests.
            if (AppControl?.CommHost != null)
            {
                AppControl.CommHost.OnQueueDataReceived += () => AppControl.CoreDispatcher.BeginInvoke(() => LoadQueue());
                AppControl.CommHost.OnTestStatusReceived += () => AppControl.CoreDispatcher.BeginInvoke(LoadTests);
            }
        }

        /// <summary>
        /// Lists the tests the station gives the selected vehicle (those with a status).
        /// </summary>
        public void LoadTests()
        {
            VehicleTests = new ObservableCollection<TestDisplay>(AppControl.AvailableTests.Select(slot => new TestDisplay(slot)).Where(test => test.Visible));
        }

        /// <summary>
        /// Lists the vehicles: the RBT vehicle in RBT mode, the stand-alone vehicle in stand-alone
        /// mode, then the station queue (with any demo vehicles) by sort order. Returns the number
        /// listed, at most 255.
        /// </summary>
        public byte LoadQueue()
        {
            var appControl = AppControl;
            Vehicles.Clear();
            if (appControl == null)
                return 0;

            if (appControl.Settings != null && appControl.RBTMode)
                Vehicles.Add(CreateRBTVehicle());
            else if (appControl.StandAloneMode)
                Vehicles.Add(new StandAloneQueueObject());

            var queue = appControl.Queue?.QueueList;
            if (queue != null)
            {
                foreach (var vehicle in queue.OrderBy(v => v.SortOrder).ToList())
                    Vehicles.Add(vehicle);
            }

            if (SelectedVehicle != null && !Vehicles.Contains(SelectedVehicle))
                SelectedVehicle = null;

            return (byte)Math.Min(Vehicles.Count, byte.MaxValue);
        }

        /// <summary>
        /// Asks the station for the queue (CoreControl prompts for a logon when nobody is logged
        /// on) and lists what is there now.
        /// </summary>
        public void RefreshQueue()
        {
            AppControl?.RefreshQueue();
            LoadQueue();
        }

        public QueueObject CreateRBTVehicle()
        {
            return new RBTQueueObject();
        }

        /// <summary>
        /// Adds the demo vehicle to the queue once.
        /// </summary>
        public void CreateDemoVehicles()
        {
            var queue = AppControl?.Queue?.QueueList;
            if (queue != null && !queue.Any(v => v is DemoQueueObject))
                queue.Add(new DemoQueueObject());
        }

        public void DiscardDemoVehicles()
        {
            var queue = AppControl?.Queue?.QueueList;
            if (queue == null)
                return;

            foreach (var vehicle in queue.OfType<DemoQueueObject>().ToList())
                queue.Remove(vehicle);
        }

        /// <summary>
        /// Makes the selected vehicle the current queue entry, which also asks the station for its
        /// test status in queue mode. With queryingSubProducts the sub-product screen follows.
        /// </summary>
        public void ExecuteVehicleSelectedCommand(bool queryingSubProducts = false)
        {
            (ShowInspectionResultCommand as RelayCommand)?.RaiseCanExecuteChanged();
            var queue = AppControl?.Queue;
            if (SelectedVehicle == null || queue == null)
                return;

            queue.CurrentQueueObject = SelectedVehicle;
            queue.UpdateVehicle();

            if (queryingSubProducts)
                navigationService.Navigate<SubProductViewModel>();
        }

        /// <summary>
        /// Turns the queue commands on or off; demo mode stays available.
        /// </summary>
        public void EnableControls(bool enable)
        {
            controlsEnabled = enable;
            (AddVehicleCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (RefreshCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (ShowInspectionResultCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        private void ExecuteAddVehicleCommand()
        {
            navigationService.Navigate<IAddVehicleViewModel>();
        }

        private void ExecuteShowInspectionResultCommand()
        {
            navigationService.Navigate<IInspectionResultViewModel>();
        }

        /// <summary>
        /// Switches demo mode through CoreControl, adds or removes the demo vehicle and lists the
        /// queue again.
        /// </summary>
        private void ExecuteRunInDemoModeCommand()
        {
            var appControl = AppControl;
            if (appControl == null)
                return;

            appControl.SwitchProgramMode();
            if (appControl.DemoMode)
                CreateDemoVehicles();
            else
                DiscardDemoVehicles();
            LoadQueue();
        }
    }
}

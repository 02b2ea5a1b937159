/*
 * Main page contract: a vehicle queue, the tests of the selected vehicle, label strings, commands,
 * and methods for loading and refreshing the queue and for creating or discarding demo vehicles.
 * Unlike most screen contracts here, it does not extend IViewModelBase.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.InspectionTest;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IMainPageViewModel
    {

        ICommand AddVehicleCommand { get; }
        string AddText { get; }
        string DemoModeText { get; }
        string InspectionResultText { get; }
        ICommand RefreshCommand { get; }
        string RefreshText { get; }
        ICommand RunInDemoModeCommand { get; }
        TestDisplay SelectedTest { get; set; }
        QueueObject SelectedVehicle { get; set; }
        string SettingsText { get; }
        string LoginText { get; }
        string LogoutText { get; }
        ICommand ShowInspectionResultCommand { get; }
        string TextHeader { get; }
        string TextSelectionHeader { get; }
        ObservableCollection<QueueObject> Vehicles { get; set; }
        ObservableCollection<TestDisplay> VehicleTests { get; set; }


        QueueObject CreateRBTVehicle();
        void CreateDemoVehicles();
        void DiscardDemoVehicles();
        void InitializeViewModel();
        /// <summary>
        /// LoadQueue returns a byte rather than a bool, so callers get a numeric result instead of
        /// a flag.
        /// </summary>
        byte LoadQueue();
        void RefreshQueue();
        void EnableControls(bool enable);
    }
}

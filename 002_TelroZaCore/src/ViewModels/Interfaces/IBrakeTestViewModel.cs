/*
 * Controls a brake test screen. Visibility flags choose which panels show, Start and Stop run the
 * test, and setup mode is entered and then left with a choice to save. Live readings, the test
 * record and the brake system identifier are exposed, and TestCompleted reports when the test is
 * complete.
 */
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.ViewModels.Interfaces;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IBrakeTestViewModel : IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        public ICommand KeyPadPressedCommand { get; }

        public bool VisibleRemoteCtrl { get; }
        public bool VisibleDisplay { get; }
        public bool VisibleInput { get; }
        public bool VisibleChart { get; }
        public bool VisibleSuspension { get; }
        public bool VisibleSideslip { get; }

        public bool Start();
        public void Stop();
        public bool EnterSetupMode();
        /// <summary>
        /// The save flag decides whether changes made in setup are kept.
        /// </summary>
        public void ExitSetupMode(bool save);
        /// <summary>
        /// Called to up load configuration after the inspection tester has restart. 
        /// </summary>
        public Task UpLoadConfig();

        public BraketestRealtime RealTimeData { get; }
        public BrakeTest Test { get; }
        public BrakeSystemIdentifier BrakeSystemID { get; }

        public bool TestCompleted { get; }
    }
}

/*
 * Speedometer test contract with SpeedTest data, a keypad command, an asynchronous Start, a
 * synchronous Stop and save-and-exit.
 */
using TelroZa.Core.InspectionTest;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface ISpeedometerViewModel : IViewModelBase
    {
        ICommand KeyPadPressedCommand { get; }
        SpeedTest SpeedTestData { get; }
        Task Start();
        void Stop();
        ICommand SaveAndExitCommand { get; }
    }
}

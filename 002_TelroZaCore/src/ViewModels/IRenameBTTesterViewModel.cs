/*
 * Drives renaming of a Bluetooth tester. Refresh and rename are offered both as commands and as
 * direct calls, while Renaming and RenameResult report progress and outcome.
 */
using TelroZa.Core.Communication;
using TelroZa.Core.ViewModels.Interfaces;
using System.ComponentModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public interface IRenameBTTesterViewModel : IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        ICommand RefreshCommand { get; }
        ICommand RenameCommand { get; }
        /// <summary>
        /// The only settable member, so this is how the view supplies the paired device to act on.
        /// </summary>
        PairedDeviceInfo CurrentBluetoothDevice { get; set; }
        InspectionTester SelectedDevice { get; }
        string SelectedLane { get; }
        bool RenameResult { get; }
        bool Renaming { get; }
        void ExecuteRefreshCommand();
        void ExecuteRenameCommand();
    }
}

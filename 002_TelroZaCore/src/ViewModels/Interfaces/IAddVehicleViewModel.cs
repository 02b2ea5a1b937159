/*
 * Gives an add-vehicle view its cancel and save-and-exit commands, with change notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IAddVehicleViewModel: IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        ICommand CancelCommand { get;  }
        ICommand SaveAndExitCommand { get; }
    }
}

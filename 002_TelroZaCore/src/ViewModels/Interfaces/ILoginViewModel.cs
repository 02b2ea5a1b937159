/*
 * Login screen contract that exposes only cancel and login commands.
 */
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface ILoginViewModel : IViewModelBase
    {
        ICommand CancelCommand { get; }
        ICommand LoginCommand { get; }
    }
}

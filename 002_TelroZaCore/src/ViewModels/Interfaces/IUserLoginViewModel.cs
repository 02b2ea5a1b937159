/*
 * User login contract: a user is chosen through SelectedUser or UserIndex from UserList and a
 * password is entered. It also exposes the invalid-password state, whether login is enabled, and a
 * Logout method.
 */
using TelroZa.Core.Models;
using System.Collections.Generic;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IUserLoginViewModel : IViewModelBase
    {
        ICommand CancelCommand { get; }
        string InvalidPasswordText { get; }
        bool IsPasswordInvalid { get; set; }
        bool IsLoginEnabled { get; }
        ICommand LoginCommand { get; }
        string Password { get; set; }
        Operator SelectedUser { get; set; }
        int UserIndex { get; set; }
        IEnumerable<Operator> UserList { get; }


        void Logout();
    }
}

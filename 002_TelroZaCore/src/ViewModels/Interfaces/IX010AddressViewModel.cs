/*
 * Address entry contract with an X010AddressModel list and index, a current address, an edited
 * string Value, a validity flag, an error message and an accept command.
 */
using TelroZa.Core.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IX010AddressViewModel : IViewModelBase
    {
        ICommand AcceptCommand { get; }
        int AddresIndex { get; set; }
        ObservableCollection<X010AddressModel> AddressList { get; }
        X010AddressModel CurrentAddress { get; }
        string ErrorMessage { get; }
        bool Valid { get; }
        string Value { get; set; }
    }
}

/*
 * Adds a vehicle-selected action to the main page view model, with the flag false by default.
 */
using TelroZa.Core.ViewModels.Interfaces;
using System.ComponentModel;

namespace TelroZa.Core.ViewModels
{
    public interface IMainPagePhoneViewModel : IMainPageViewModel, IViewModel, INotifyPropertyChanged
    {
        void ExecuteVehicleSelectedCommand(bool queryingSubProducts = false);
    }
}

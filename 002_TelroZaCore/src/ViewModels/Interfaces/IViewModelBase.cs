/*
 * Shared view model base contract, with a navigation action enum and delegates for success and
 * exceptions. It adds callbacks, a close action, page lifecycle hooks, vehicle titles, a log and
 * raw data.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels.Interfaces
{
    /// <summary>
    /// NA is 0, so a default NavigatorAction means neither push nor pop.
    /// </summary>
    public enum NavigatorAction { NA, push, pop }
    public delegate void OnSuccesEvent();
    public delegate void OnExceptionEventHandler(object Sender, Exception e);

    public interface IViewModelBase : IViewModel
    {
        OnSuccesEvent OnSucces { get; set; }
        OnExceptionEventHandler OnException { get; set; }

        Func<Task> CloseAction { get; set; }

        Task PageLoaded();

        int Translation { get; set; }
        string VehicleMake { get; }
        string VehicleSubTitle { get; }
        string PageTitle { get; }
        ObservableCollection<string> Log { get; }

        void AddLogEntry(string entry);

        void ExitWithWarning();

        void SaveOrExitDialog();

        bool OnBackButtonPressed();
        void OnAppearing();
        void OnDisappearing();
        string RawData { get; set; }
    }
}

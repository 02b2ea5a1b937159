/*
 * Contract that exposes a bindable collection of OverviewResultItem entries for a results
 * overview.
 */
using System.Collections.ObjectModel;
using TelroZa.Core.ViewModels.Base;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IOverviewResultsViewModel : IViewModelBase
    {
        ObservableCollection<OverviewResultItem> OverviewResults { get; set; }
    }
}

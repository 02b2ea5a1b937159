/*
 * Holds the result items the overview page binds to, starting with an empty list, and gives the
 * page its title key.
 */
using System.Collections.ObjectModel;
using TelroZa.Core.ViewModels.Base;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// The results overview reached from the inspection result screen.
    /// </summary>
    public class OverviewResultsViewModel : ViewModelBase, IOverviewResultsViewModel
    {
        private ObservableCollection<OverviewResultItem> overviewResults = new ObservableCollection<OverviewResultItem>();

        public ObservableCollection<OverviewResultItem> OverviewResults
        {
            get => overviewResults;
            // Replacing the list raises a change only for a different instance; edits to the
            // current list notify through the collection itself.
            set => SetProperty(ref overviewResults, value);
        }

        protected override string GetPageTitle() => "_Overview";
    }
}

/*
 * Navigation contract where Navigate and Popup take a destination view model type plus an optional
 * parameter and return Task<IViewModel>, while PushModalAsync takes an instance.
 */
using TelroZa.Core.ViewModels.Interfaces;
using System.Threading.Tasks;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface INavigationService
    {
        bool CanGoBack { get; }
        void GoBack();
        Task PopToRootAsync();
        Task<IViewModel> Navigate<TDestinationViewModel>(object parameter = null) where TDestinationViewModel : class, IViewModel;
        Task<IViewModel> Popup<TDestinationViewModel>(object parameter = null) where TDestinationViewModel : class, IViewModel;
        Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;
        /// <summary>
        /// The bar colour is held as a uint.
        /// </summary>
        uint BarBackgroundColor { get; set; }

    }
}

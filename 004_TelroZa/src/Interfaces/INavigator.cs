/*
 * Declares push and pop navigation addressed by view model type rather than by page.
 */
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;

namespace TelroZa.Interfaces
{
    public interface INavigator
    {
        /// <summary>
        /// Pops return IViewModel, so callers must cast to the concrete type.
        /// </summary>
        Task<IViewModel> PopAsync();
        Task<IViewModel> PopModalAsync();
        Task PopToRootAsync();

        /// <summary>
        /// setStateAction receives a TViewModel so the caller can set its state.
        /// </summary>
        Task<TViewModel> PushAsync<TViewModel>(bool popup, NavigationParameter param = null, Action<TViewModel> setStateAction = null)
               where TViewModel : class, IViewModel;

        /// <summary>
        /// A public modifier on an interface member requires C# 8 or later.
        /// </summary>
        public Task<TViewModel> PushAsync<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushModalAsync<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class, IViewModel;

        Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;
    }
}

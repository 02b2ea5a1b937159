using System;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Factories;
using TelroZa.Interfaces;
using Xamarin.Forms;

namespace TelroZa.Services
{
    /// <summary>
    /// Navigation by view model type: the view factory builds the page with its view model, and
    /// the page goes onto the navigation stack of the main page. The view model of a pushed page
    /// gets LastAction push, and the one of the page that a pop uncovers gets LastAction pop, both
    /// before the page appears.
    /// </summary>
    public class Navigator : INavigator, INavigationService
    {
        private readonly Lazy<INavigation> navigation;
        private readonly IViewFactory viewFactory;
        private readonly Func<Page> currentPage;
        private uint barBackgroundColor;

        public Navigator(Lazy<INavigation> navigation, IViewFactory viewFactory, Func<Page> currentPage)
        {
            this.navigation = navigation;
            this.viewFactory = viewFactory;
            this.currentPage = currentPage;
        }

        /// <summary>
        /// Read on first use, so the main page must be set by then.
        /// </summary>
        private INavigation Navigation => navigation.Value;

        #region INavigator

        public async Task<IViewModel> PopAsync()
        {
            // The page below the top one is the one uncovered.
            var stack = Navigation.NavigationStack;
            if (stack.Count > 1)
            {
                MarkPopped(stack[stack.Count - 2]);
            }
            Page view = await Navigation.PopAsync();
            return view?.BindingContext as IViewModel;
        }

        public async Task<IViewModel> PopModalAsync()
        {
            // Closing a modal page uncovers the modal page below it, or else the top of the
            // navigation stack.
            var modals = Navigation.ModalStack;
            MarkPopped(modals.Count > 1 ? modals[modals.Count - 2] : Navigation.NavigationStack.LastOrDefault());
            Page view = await Navigation.PopModalAsync();
            return view?.BindingContext as IViewModel;
        }

        public async Task PopToRootAsync()
        {
            MarkPopped(Navigation.NavigationStack.FirstOrDefault());
            await Navigation.PopToRootAsync();
        }

        public async Task<TViewModel> PushAsync<TViewModel>(bool popup, NavigationParameter param = null, Action<TViewModel> setStateAction = null)
            where TViewModel : class, IViewModel
        {
            TViewModel viewModel;
            var view = viewFactory.Resolve(out viewModel, param, setStateAction) as Page;
            await Push(view, viewModel, popup);
            return viewModel;
        }

        public async Task<TViewModel> PushAsync<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IViewModel
        {
            var view = viewFactory.Resolve(viewModel);
            await Push(view, viewModel, false);
            return viewModel;
        }

        public async Task<TViewModel> PushModalAsync<TViewModel>(Action<TViewModel> setStateAction = null)
            where TViewModel : class, IViewModel
        {
            return await PushAsync(true, null, setStateAction);
        }

        /// <summary>
        /// Serves INavigator and INavigationService alike.
        /// </summary>
        public async Task<TViewModel> PushModalAsync<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IViewModel
        {
            var view = viewFactory.Resolve(viewModel);
            await Push(view, viewModel, true);
            return viewModel;
        }

        #endregion INavigator

        #region INavigationService

        public bool CanGoBack => Navigation.ModalStack.Count > 0 || Navigation.NavigationStack.Count > 1;

        /// <summary>
        /// Closes the top modal page if there is one, otherwise the top page; on the root page it
        /// does nothing.
        /// </summary>
        public void GoBack()
        {
            if (Navigation.ModalStack.Count > 0)
            {
                _ = PopModalAsync();
            }
            else if (Navigation.NavigationStack.Count > 1)
            {
                _ = PopAsync();
            }
        }

        /// <summary>
        /// The parameter reaches the new view model as a NavigationParameter holding it.
        /// </summary>
        public async Task<IViewModel> Navigate<TDestinationViewModel>(object parameter = null)
            where TDestinationViewModel : class, IViewModel
        {
            return await PushAsync<TDestinationViewModel>(false, new NavigationParameter(parameter));
        }

        public async Task<IViewModel> Popup<TDestinationViewModel>(object parameter = null)
            where TDestinationViewModel : class, IViewModel
        {
            return await PushAsync<TDestinationViewModel>(true, new NavigationParameter(parameter));
        }

        /// <summary>
        /// The colour as ARGB, applied to the navigation page holding the current page.
        /// </summary>
        public uint BarBackgroundColor
        {
            get => barBackgroundColor;
            set
            {
                barBackgroundColor = value;
                if (currentPage()?.Parent is NavigationPage navigationPage)
                {
                    navigationPage.BarBackgroundColor = Color.FromUint(value);
                }
            }
        }

        #endregion INavigationService

        private async Task Push(Page view, IViewModel viewModel, bool modal)
        {
            viewModel.LastAction = NavigatorAction.push;
            if (modal)
            {
                await Navigation.PushModalAsync(view);
            }
            else
            {
                await Navigation.PushAsync(view);
            }
        }

        private static void MarkPopped(Page page)
        {
            if (page?.BindingContext is IViewModel viewModel)
            {
                viewModel.LastAction = NavigatorAction.pop;
            }
        }
    }
}

/*
 * Maps view-model types to view types and builds a view for a view model by resolving both from
 * the Autofac context and binding them. Register fills the map, and the Resolve overloads look the
 * view type up in it. The out-parameter overload also creates the view model with the navigation
 * parameter, applies optional state and signals that the page has loaded.
 */
using System;
using System.Collections.Generic;
using Autofac;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using Xamarin.Forms;

namespace TelroZa.Factories
{
    public class ViewFactory : IViewFactory
    {
        private readonly IComponentContext _componentContext;

        /// <summary>
        /// Keyed by view-model type; registering the same view model again replaces the earlier
        /// view.
        /// </summary>
        private readonly IDictionary<Type, Type> _map = new Dictionary<Type, Type>();

        public ViewFactory(IComponentContext componentContext)
        {
            _componentContext = componentContext;
        }

        public void Register<TViewModel, TView>()
            where TViewModel : class, IViewModel
            where TView : VisualElement
        {
            _map[typeof(TViewModel)] = typeof(TView);
        }

        public Page Resolve<TViewModel>(NavigationParameter param = null, Action<TViewModel> setStateAction = null)
            where TViewModel : class, IViewModel
        {
            TViewModel viewModel;

            // Yields null if the registered view is a VisualElement but not a Page.
            return Resolve(out viewModel, param, setStateAction) as Page;
        }

        public VisualElement Resolve<TViewModel>(out TViewModel viewModel, NavigationParameter param = null, Action<TViewModel> setStateAction = null)
            where TViewModel : class, IViewModel
        {
            viewModel = default(TViewModel);
            // Any failure, including an unregistered view model, is passed on to the caller as an
            // exception.
            // The navigation parameter is passed as a typed constructor argument, even when it
            // is null.
            viewModel = _componentContext.Resolve<TViewModel>(new TypedParameter(typeof(NavigationParameter), param));

            var viewType = _map[typeof(TViewModel)];
            var view = _componentContext.Resolve(viewType) as VisualElement;
            
            //before any properties are set, intialize any State based data

            if (setStateAction != null)
                viewModel.SetState<TViewModel>(setStateAction);

            // Binding comes after SetState and before PageLoaded, so PageLoaded runs with the view
            // already bound, and only for view models that also implement IViewModelBase.
            view.BindingContext = viewModel;

            (viewModel as IViewModelBase)?.PageLoaded();

            return view;
        }

        /// <summary>
        /// Binds an existing view model without creating one, applying state or calling PageLoaded;
        /// the registered view must be a Page, or setting its binding context fails.
        /// </summary>
        public Page Resolve<TViewModel>(TViewModel viewModel)
            where TViewModel : class, IViewModel
        {
            var viewType = _map[typeof(TViewModel)];
            var view = _componentContext.Resolve(viewType) as Page;
            view.BindingContext = viewModel;
            return view;
        }
    }
}

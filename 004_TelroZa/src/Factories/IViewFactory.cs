/*
 * Declares how view model types are mapped to views and the ways to build a view for one.
 */
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using Xamarin.Forms;

namespace TelroZa.Factories
{
    public interface IViewFactory
    {
        /// <summary>
        /// TView only needs to be a VisualElement, so a registered view does not have to be a Page.
        /// </summary>
        void Register<TViewModel, TView>() where TViewModel : class, IViewModel
                                           where TView : VisualElement;

        Page Resolve<TViewModel>(NavigationParameter param=null, Action<TViewModel> setStateAction=null) where TViewModel : class, IViewModel;
        /// <summary>
        /// Returns a VisualElement rather than a Page and hands the view model back through the out
        /// parameter.
        /// </summary>
        VisualElement Resolve<TViewModel>(out TViewModel viewModel, NavigationParameter param = null, Action<TViewModel> setStateAction = null) where TViewModel : class, IViewModel;
        /// <summary>
        /// Takes a view model that is already built instead of creating one.
        /// </summary>
        Page Resolve<TViewModel>(TViewModel viewModel) where TViewModel : class, IViewModel;
   }
}

/*
 * Phone page that passes appearing and disappearing to its view model, trims the toolbar by app
 * mode and debug state, and asks the embedded view to redo its layout. OnAppearing casts the
 * binding context to OBFCMViewModel, so it must be one. Layout is adjusted on each appearing and
 * whenever the size flips between portrait and landscape.
 */
using Autofac;
using TelroZa.Core;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.OBD;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelroZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OBFCMPagePhone : ContentPage
    {
        public OBFCMPagePhone()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ViewModelBase)BindingContext).OnAppearing();

            if (TelroZa.Core.AppControl.CoreControl.appControl.StandAloneMode)
            {
                // Stand-alone mode drops the Wi-Fi item, otherwise the new item, so exactly one of
                // the two stays.
                ToolbarItems.Remove((ToolbarItem)mniWifi);
            }
            else
            {
                ToolbarItems.Remove((ToolbarItem)mniNew);
            }
            // The OBD browser is a debugging aid, offered in debug mode only.
            if (!((OBFCMViewModel)BindingContext).DebugModeActive)
            {
                ToolbarItems.Remove(mniBrowse);
            }

            obfcmView.AdjustLayout();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ViewModelBase)BindingContext).OnDisappearing();
        }

        private void mniBrowse_Clicked(object sender, System.EventArgs e)
        {
            LocatorService.Navigation.Navigate<OBDBrowseViewModel>();
        }

        private enum PageOrientation
        {
            undefined = 0,
            horizontal = 1,
            vertical = 2
        }

        /// <summary>
        /// Starts as undefined, so the first size allocation always counts as a change.
        /// </summary>
        private PageOrientation CurrentOrientation;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Equal sides count as horizontal; 400 by 800 gives vertical.
            var newOrientation = height > width ? PageOrientation.vertical : PageOrientation.horizontal;

            // Repeated allocations with an unchanged orientation skip the relayout.
            if (newOrientation != CurrentOrientation)
            {
                CurrentOrientation = newOrientation;
                obfcmView.AdjustLayout();
            }
        }
    }
}

using TelroZa.Core;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.OBD;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelroZa.Views
{
    /// <summary>
    /// The OBFCM page for tablets: the phone page's view and toolbar, with the request and
    /// response panel beside the view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OBFCMPageTablet : ContentPage
    {
        public OBFCMPageTablet()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ViewModelBase)BindingContext).OnAppearing();

            // Stand-alone mode hides Wi-Fi, otherwise "new vehicle"; a later Remove just returns
            // false.
            if (TelroZa.Core.AppControl.CoreControl.appControl.StandAloneMode)
            {
                ToolbarItems.Remove(mniWifi);
            }
            else
            {
                ToolbarItems.Remove(mniNew);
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

        private bool? horizontal;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Size is allocated many times; the layout is redone only when the page turns.
            bool newHorizontal = width >= height;
            if (newHorizontal != horizontal)
            {
                horizontal = newHorizontal;
                obfcmView.AdjustLayout();
            }
        }
    }
}

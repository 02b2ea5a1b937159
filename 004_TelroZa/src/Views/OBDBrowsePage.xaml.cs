/*
 * Forwards the page's appearing and disappearing events to the view model taken from its binding
 * context, and sets the view model's selected command when a picker inside a bound row gains
 * focus.
 */
using TelroZa.Core.Communication.OBD;
using TelroZa.Core.Services;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.OBD;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelroZa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OBDBrowsePage : ContentPage
    {
        OBDBrowseViewModel viewmodel;
        public OBDBrowsePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // BindingContext must hold an OBDBrowseViewModel by the time the page appears, or this
            // cast throws.
            viewmodel = (OBDBrowseViewModel)BindingContext;
            viewmodel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewmodel.OnDisappearing();
        }

        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            // The focused picker's parent carries its row's OBDCommand as binding context, so
            // focusing a picker selects that row's command.
            viewmodel.SelectedCommand = (OBDCommand)((BindableObject)((Element)sender).Parent).BindingContext;
        }
    }
}

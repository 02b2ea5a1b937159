using Xamarin.Forms;

namespace TelroZa.Views
{
    /// <summary>
    /// The OBFCM page for tablets: the phone page, with its title unpadded and the request and
    /// response panel beside the view.
    /// </summary>
    public class OBFCMPageTablet : OBFCMPagePhone
    {
        public OBFCMPageTablet()
        {
            SetBinding(TitleProperty, new Binding("FullPageTitle"));

            // The phone page's grid holds the view; it gets a second column for the panel.
            var grid = (Grid)Content;
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(CreateResponsePanel(), 1, 0);
        }

        /// <summary>
        /// The Synsdata request and its answer, shown in debug mode.
        /// </summary>
        private static View CreateResponsePanel()
        {
            var panel = new StackLayout { Padding = new Thickness(8, 4), Spacing = 4 };
            panel.Children.Add(new Label { FontAttributes = FontAttributes.Bold, Text = "Request" });
            panel.Children.Add(CreateBoundLabel("RestFullRequest"));
            panel.Children.Add(new Label { FontAttributes = FontAttributes.Bold, Text = "Response" });
            panel.Children.Add(CreateBoundLabel("RestFullResponse"));

            var scroll = new ScrollView { Content = panel, WidthRequest = 320 };
            scroll.SetBinding(IsVisibleProperty, new Binding("ResponsePanelIsVisible"));
            return scroll;
        }

        private static Label CreateBoundLabel(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }
    }
}

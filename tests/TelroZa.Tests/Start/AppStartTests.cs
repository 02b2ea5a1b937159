using TelroZa.Core.ViewModels.OBD;
using TelroZa.Views;
using Xamarin.Forms;
using Xunit;

namespace TelroZa.Tests.Start
{
    public class AppStartTests
    {
        /// <summary>
        /// The app started as the Android host starts it comes up on the OBFCM reader page:
        /// stand-alone title, toolbar, VIN entry, the read-out choice, the buttons and the value
        /// rows; "show" prints the same page again.
        /// </summary>
        [Fact]
        public void StartedAppShowsTheObfcmPageAndShowReprintsIt()
        {
            using (var app = new AppHarness())
            {
                string screen = app.Screen;
                Assert.StartsWith("== OBFCM Reader ==", screen);
                Assert.Contains("toolbar: [BluetoothClosed.png] [Nyt køretøj]", screen);
                Assert.Contains("VIN: []", screen);
                Assert.Contains("[ ] OBFCM-udlæsning påkrævet", screen);
                Assert.Contains("<Læs> | <Gem> | <Del>", screen);
                Assert.Contains("- Stelnummer (VIN)", screen);
                Assert.Contains(screen, app.Output.ToString());

                int printed = app.Output.ToString().Length;
                app.Execute("show");

                Assert.Equal(screen, app.Output.ToString().Substring(printed).Trim());
            }
        }

        /// <summary>
        /// On a tablet the bootstrapper roots the navigation at the tablet form of the page, bound
        /// to the OBFCM view model, with the same read-out; its request panel stays hidden outside
        /// debug mode.
        /// </summary>
        [Fact]
        public void OnATabletTheTabletPageIsTheRoot()
        {
            using (var app = new AppHarness(idiom: "Tablet"))
            {
                Page root = ((NavigationPage)Application.Current.MainPage).RootPage;
                Assert.IsType<OBFCMPageTablet>(root);
                Assert.IsType<OBFCMViewModel>(root.BindingContext);
                Assert.Contains("<Læs> | <Gem> | <Del>", app.Screen);
                Assert.DoesNotContain("Request", app.Screen);
            }
        }
    }
}

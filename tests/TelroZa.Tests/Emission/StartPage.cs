using Xamarin.Forms;

namespace TelroZa.Tests.Emission
{
    /// <summary>
    /// The emission pages have no views, so nothing is pushed over the start page. This does what
    /// that push would do to it: the OBFCM page goes out of sight, and its view model stops its
    /// OBD link, which would otherwise go on reading what the shared Bluetooth link receives.
    /// </summary>
    internal static class StartPage
    {
        public static void Leave(AppHarness app)
        {
            ((NavigationPage)Application.Current.MainPage).CurrentPage.SendDisappearing();
            app.RunUntilIdle();
        }
    }
}

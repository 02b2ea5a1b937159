/*
 * Base for test page view models: passes the settings menu handler to its base and exposes the
 * application's current test as Test.
 */
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;
using Xamarin.Forms;

namespace TelroZa.Core.ViewModels
{
    public class TestViewModel : ViewModelBaseCommunication, ITestViewModel
    {
        public TCurrentTest Test => AppControl.CurrentTest;
        public TestViewModel(ISettingsMenuHandler settingsMenuHandler) : base(settingsMenuHandler){}
    }
}

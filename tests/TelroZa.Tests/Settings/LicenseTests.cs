using TelroZa.Core.ViewModels;
using Xunit;

namespace TelroZa.Tests.Settings
{
    public class LicenseTests
    {
        /// <summary>
        /// The licence screen shows a six-digit number, kept over a new start; a key entered while
        /// the station has granted no licence is refused with the code's dialog and the app stays
        /// unlicensed on the page it was on.
        /// </summary>
        [Fact]
        public void AWrongKeyIsRefusedWithItsDialogAndTheLicenceStaysUnset()
        {
            using (var app = new AppHarness())
            {
                var licence = app.Resolve<LicenseViewModel>();
                long number = licence.LicenseRandomNo;
                Assert.InRange(number, 100000, 999999);

                licence.LicenseKey = 123456;
                licence.RegisterCommand.Execute(null);
                app.RunUntilIdle();

                Assert.Contains("Forkert licens nøgle", app.Screen);
                Assert.False(licence.settingslocal.IsValidLicense());
                app.Execute("answer OK");
                Assert.StartsWith("== OBFCM Reader ==", app.Screen);

                app.StartAgain();
                Assert.Equal(number, app.Resolve<LicenseViewModel>().LicenseRandomNo);
            }
        }
    }
}

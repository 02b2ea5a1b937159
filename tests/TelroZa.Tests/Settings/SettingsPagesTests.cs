/*
 * Tests for the settings pages, each driving view models resolved from an AppHarness and checking
 * what persists in the settings store or shows on the screen. Several tests call StartAgain and
 * resolve the page again, so a passing value must come from storage rather than the old instance.
 * The class reads the Wi-Fi network variable when it is constructed and writes it back in Dispose.
 * xUnit builds and disposes one instance per test, so the variable set by the Wi-Fi test does not
 * reach the other tests.
 */
using System;
using System.Linq;
using TelroZa.Core.Models;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Settings;
using Xunit;

namespace TelroZa.Tests.Settings
{
    public class SettingsPagesTests : IDisposable
    {
        /// <summary>
        /// Read at construction, before any test body runs, so it holds the value from outside this
        /// test.
        /// </summary>
        private readonly string savedNetworks = Environment.GetEnvironmentVariable("TELROZA_WIFI_NETWORKS");

        public void Dispose()
        {
            // A null saved value removes the variable again instead of leaving the test's list
            // behind.
            Environment.SetEnvironmentVariable("TELROZA_WIFI_NETWORKS", savedNetworks);
        }

        [Fact]
        public void SettingsChangedOnThePagesAreReadBackAfterANewStart()
        {
            using (var app = new AppHarness())
            {
                var general = app.Resolve<GeneralSettingsViewModel>();
                Assert.True(general.EnableForEdit);
                general.CopyLocalToHostCommand.Execute(null);
                general.Lane = 2;
                general.LaneName = "Lane 2";
                general.NetworkName = "Manual";
                general.WiFiNetworkName = "inspection-hall";
                // Set through the tester page, and read back at the end as the unsigned 4711u in
                // SRNoX010.
                app.Resolve<TesterSettingsViewModel>().SetX010SRNo(4711);

                // StartAgain gives fresh view models, as NotSame below confirms, so each assertion
                // after it checks what was stored.
                app.StartAgain();

                var again = app.Resolve<GeneralSettingsViewModel>();
                Assert.NotSame(general, again);
                Assert.Equal(2, again.Lane);
                Assert.Equal("Lane 2", again.LaneName);
                Assert.False(again.EnableForEdit);
                // The network name "Manual" comes back as the manual-network flag rather than as a
                // name.
                Assert.True(again.ManualNetworkSelected);
                Assert.Equal("inspection-hall", again.WiFiNetworkName);
                Assert.Equal(again.LocalIPAddress, again.Settings.LaneIP);
                Assert.Equal(4711u, app.Resolve<TesterSettingsViewModel>().Settings.SRNoX010);
            }
        }

        /// <summary>
        /// Checking the app's permissions asks the system for the denied ones only, and for
        /// nothing when all are granted.
        /// </summary>
        [Fact]
        public void CheckingAppPermissionsRequestsTheDeniedOnes()
        {
            using (var app = new AppHarness())
            {
                var general = app.Resolve<GeneralSettingsViewModel>();
                general.CheckAppPermissionsCommand.Execute(null);
                // With nothing denied, no request line may appear in the output at all.
                Assert.DoesNotContain("[request permissions", app.Output.ToString());

                // With only CAMERA denied, the request lists that one permission, under the number
                // printed in the expected line.
                Environment.SetEnvironmentVariable("TELROZA_DENIED_PERMISSIONS", "android.permission.CAMERA");
                general.CheckAppPermissionsCommand.Execute(null);
                Assert.Contains("[request permissions 3000] android.permission.CAMERA\n", app.Output.ToString());
            }
        }

        [Fact]
        public void ABackupMadeOnThePageIsRestoredOverLaterChanges()
        {
            using (var app = new AppHarness())
            {
                var general = app.Resolve<GeneralSettingsViewModel>();
                general.LaneName = "Lane 1";
                general.BackupCreateCommand.Execute(null);
                // Lets the confirmation dialog reach the screen before it is checked and answered.
                app.RunUntilIdle();
                Assert.Contains("Sikkerhedskopi af indstillingerne er oprettet", app.Screen);
                app.Execute("answer OK");
                // Changed after the backup, so the restore has to overwrite it.
                general.LaneName = "Lane 9";

                general.BackupRestoreCommand.Execute(null);
                app.RunUntilIdle();

                Assert.Contains("Ændringen kræver, at appen genstartes", app.Screen);
                Assert.Equal("Lane 1", general.LaneName);
                // The restore must reach the shared station settings instance as well, not only
                // the page's property.
                Assert.Equal("Lane 1", ((TSettings)app.Resolve<IStationSettings>()).LaneName);
            }
        }

        [Fact]
        public void ResetToDefaultIsAskedForAndCancellingKeepsTheSettings()
        {
            using (var app = new AppHarness())
            {
                var general = app.Resolve<GeneralSettingsViewModel>();
                general.LaneName = "Lane 1";

                general.ResetToDefaultCommand.Execute(null);
                app.RunUntilIdle();
                Assert.Contains("Do you really want to reset ALL settings?", app.Screen);
                // Answering "Annuller" cancels, so the lane name set before must survive.
                app.Execute("answer Annuller");

                Assert.Equal("Lane 1", general.LaneName);
                Assert.DoesNotContain("Do you really", app.Screen);
            }
        }

        /// <summary>
        /// The pairs entered on the settings page are kept by its own settings instance; the OBFCM
        /// reader's licence check holds the pairs of another, and must see them once saved. A pair
        /// not saved is dropped when the grid appears again. (Made-up serials and keys.)
        /// </summary>
        [Fact]
        public void KeyPairsSavedOnLeavingTheGridReachTheObfcmLicenceCheckAndANewStart()
        {
            using (var app = new AppHarness())
            {
                var general = app.Resolve<GeneralSettingsViewModel>();
                general.OnAppearing();
                // No pairs, no grid: height 0 here, 50 once exactly one pair is kept.
                Assert.Equal(0, general.SerialNoGridHeight);
                general.Settings.SerialNoKeyPairs.Add(new SerialNoKeyPair { SerialNo = "TEST-1234", Key = 1234 });
                // Leaving the page saves the first pair.
                general.OnDisappearing();
                general.OnAppearing();
                general.Settings.SerialNoKeyPairs.Add(new SerialNoKeyPair { SerialNo = "TEST-5678", Key = 5678 });
                // Appearing again without leaving first drops the unsaved second pair.
                general.OnAppearing();

                Assert.Equal(50, general.SerialNoGridHeight);
                Assert.True(Unlocks(app, 1234));
                Assert.False(Unlocks(app, 5678));

                app.StartAgain();
                Assert.True(Unlocks(app, 1234));
            }
        }

        /// <summary>Whether the OBFCM reader's licence check takes an adapter with this lock.</summary>
        private static bool Unlocks(AppHarness app, int adapterLock)
        {
            // Resolved on every call, so after StartAgain the check reads the pairs from storage.
            var check = app.Resolve<LicenseValidation>();
            check.SetLock(adapterLock);
            return check.IsValid();
        }

        /// <summary>
        /// The local administrators are chosen among the operators the station sent; leaving the
        /// page keeps their initials in the settings.
        /// </summary>
        [Fact]
        public void AnOperatorMadeLocalAdministratorIsKeptInTheSettings()
        {
            using (var station = new StationHarness())
            {
                var admins = station.App.Resolve<UserSelectionViewModel>();
                Assert.DoesNotContain(admins.Users, u => u.IsAdm);
                var user = admins.Users.First();
                user.IsAdm = true;

                // Leaving by the back button is what writes the chosen initials into AdmUsers.
                admins.OnBackButtonPressed();

                Assert.Equal(new[] { user.Initials }, station.App.AppControl.Settings.AdmUsers);
            }
        }

        [Fact]
        public void RefreshingTheWifiListShowsTheNetworksTheScanFinds()
        {
            // Set before the harness is built so the scan sees it; Dispose restores the earlier
            // value.
            Environment.SetEnvironmentVariable("TELROZA_WIFI_NETWORKS", "inspection-hall;office");
            using (var app = new AppHarness())
            {
                var general = app.Resolve<GeneralSettingsViewModel>();
                Assert.Empty(general.WiFiNetworks);

                general.RefreshWifiListCommand.Execute(null);

                // Until keeps polling until the confirmation appears, because the refresh finishes
                // later.
                Assert.True(app.Until(() => app.Screen.Contains("Listen over Wi-Fi-netværk er opdateret")));
                Assert.Equal(new[] { "inspection-hall", "office" }, general.WiFiNetworks);
            }
        }
    }
}

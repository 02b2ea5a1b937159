using System.Linq;
using TelroZa.Core.Communication;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using Xunit;

namespace TelroZa.Tests.Station
{
    public class StationConnectionTests
    {
        /// <summary>
        /// Connected in full station control, the app asks the station for its set-up and keeps
        /// what it sends: the station's version and name, its operators and lanes (which the
        /// login page lists), classes, products of the set-up database; the licence request is
        /// refused by the station, so the app stays unlicensed.
        /// </summary>
        [Fact]
        public void ConnectingToTheStationDownloadsItsSetUp()
        {
            using (var station = new StationHarness())
            {
                var login = station.Resolve<LoginViewModel>();

                Assert.Equal(0x04000507u, station.AppControl.Settings.FCVersion);
                Assert.Equal("Test station", station.AppControl.Settings.StationName);
                Assert.Equal(new[] { "AB", "CD" }, login.UserList.Select(u => u.Initials).OrderBy(i => i));
                Assert.Equal(new[] { "Lane 1", "Lane 2", "Yard" }, login.Lanes);
                Assert.Equal(2, station.AppControl.VehicleClassList.Count());
                Assert.Equal("{0F000000-0000-0000-0000-000000000001}", station.AppControl.ProductList.Single().GUIDPRODUCT);
                Assert.NotEmpty(station.Station.Messages((byte)CommRequest.Request_AndroidLicenseValidation));
                Assert.False(station.AppControl.ValidLicense);
            }
        }
    
        [Fact]
        public void TheZoneChosenInTheLanePickerIsTheOneShownAgain()
        {
            using (var station = new StationHarness())
            {
                var login = station.Resolve<LoginViewModel>();
                login.MultiLane = true;

                login.LaneName = "Yard";

                Assert.Equal("Yard", login.LaneName);
                Assert.Equal(0, station.AppControl.Settings.Lane);
                Assert.Equal(1, station.AppControl.Settings.Zone);
            }
        }

        /// <summary>
        /// The station refuses the app licence, and the operator login page stays closed: its
        /// login cannot run and the password shows as invalid.
        /// </summary>
        [Fact]
        public void WithTheLicenceRefusedTheOperatorLoginPageCannotLogIn()
        {
            using (var station = new StationHarness())
            {
                var login = station.Resolve<IUserLoginViewModel>();

                Assert.False(login.LoginCommand.CanExecute(null));
                Assert.True(login.IsPasswordInvalid);
            }
        }
    }
}

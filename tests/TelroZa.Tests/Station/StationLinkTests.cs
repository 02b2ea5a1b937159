using System.Linq;
using TelroZa.Core;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.ViewModels;
using Xunit;

namespace TelroZa.Tests.Station
{
    /// <summary>
    /// The station link's error paths the jobs rest on (ConnectionUDPBase under CoreControl's
    /// station host), with the faults made by the station stand-in.
    /// </summary>
    public class StationLinkTests
    {
        private const byte Status = (byte)CommRequest.Status;

        /// <summary>
        /// A status frame the station never got is sent again once the wait for its Done runs out,
        /// and the station handles it once.
        /// </summary>
        [Fact]
        public void AFrameLostOnTheWayIsSentAgainAfterTheWaitForItsDone()
        {
            using (var station = new StationHarness())
            {
                station.SelectVehicle();
                station.Station.FaultType = Status;
                station.Station.LoseNext = 1;

                station.AppControl.CommHost.SetStatus(TestID.Visual1, TestStatusChange.Started);

                Assert.True(station.RunUntil(() => station.Station.Messages(Status).Any()));
                Assert.Equal(0, station.Station.LoseNext);
                Assert.True(station.RunUntil(() => !((ConnectionUDPBase)station.AppControl.UDP).Busy));
                Assert.Single(station.Station.Messages(Status));
            }
        }

        /// <summary>
        /// A frame that reaches the station corrupted is refused with NotAcknowledge, and the app
        /// sends it again at once.
        /// </summary>
        [Fact]
        public void AFrameTheStationRefusesAsCorruptIsSentAgain()
        {
            using (var station = new StationHarness())
            {
                station.SelectVehicle();
                station.Station.FaultType = Status;
                station.Station.GarbleNext = 1;

                station.AppControl.CommHost.SetStatus(TestID.Visual1, TestStatusChange.Started);

                Assert.True(station.RunUntil(() => station.Station.Messages(Status).Any(), 1500));
                Assert.Equal(0, station.Station.GarbleNext);
                Assert.Single(station.Station.Messages(Status));
            }
        }

        /// <summary>
        /// A corrupt frame from the station is refused by the app with NotAcknowledge; the station
        /// sends it again and the app takes it (here the queue).
        /// </summary>
        [Fact]
        public void ACorruptFrameFromTheStationIsRefusedAndTakenWhenSentAgain()
        {
            using (var station = new StationHarness())
            {
                station.LogIn();
                var main = station.Resolve<MainPageViewModel>();
                station.Station.GarbleNextAnswer = 1;

                main.RefreshCommand.Execute(null);

                Assert.True(station.RunUntil(() => main.Vehicles.Count == 2));
                Assert.Equal(1, station.Station.NacksReceived);
            }
        }

        /// <summary>
        /// A frame the station sends twice under the same run number is acknowledged both times
        /// but handled once.
        /// </summary>
        [Fact]
        public void AFrameRepeatedWithTheSameRunNumberIsAcknowledgedButHandledOnce()
        {
            using (var station = new StationHarness())
            {
                int statuses = 0;
                station.AppControl.CommHost.OnTestStatusReceived += () => statuses++;
                station.AppControl.CommHost.RequestTestStatus(StationHarness.SecondVehicle);
                Assert.True(station.RunUntil(() => statuses == 1));
                int acks = station.Station.AcksReceived;

                station.Station.SendAgain((byte)CommReceive.TestStatus);

                Assert.True(station.RunUntil(() => station.Station.AcksReceived == acks + 1));
                station.App.RunUntilIdle(200);
                Assert.Equal(1, statuses);
            }
        }
    }
}

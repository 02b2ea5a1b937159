using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TelroZa.Core.InspectionTest
{
    /// <summary>
    /// One test of the vehicle: its status and result from the station, the testers that can run
    /// it with the one picked, and the test object running now (whose Communication the test
    /// screens talk through).
    /// </summary>
    public class TestSlot
    {
        private TestStatus status;
        private PassFailResultValue passFail = PassFailResultValue.none;
        private int testerIndex = -1;

        public TestSlot(TestType id)
        {
            ID = id;
        }

        public TestType ID { get; set; }

        /// <summary>
        /// Called after the status, the result or the testers change, so a list item can refresh.
        /// </summary>
        public Action OnStatusChanged { get; set; }

        public TestStatus Status
        {
            get => status;
            set
            {
                if (status != value)
                {
                    status = value;
                    OnStatusChanged?.Invoke();
                }
            }
        }

        public PassFailResultValue PassFail
        {
            get => passFail;
            set
            {
                if (passFail != value)
                {
                    passFail = value;
                    OnStatusChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// The testers that can run this test.
        /// </summary>
        public List<InspectionTester> Testers { get; set; } = new List<InspectionTester>();

        /// <summary>
        /// The Bluetooth names of Testers, in the same order, for a picker.
        /// </summary>
        public List<string> TesterNames { get; set; } = new List<string>();

        /// <summary>
        /// The picked entry of Testers; setting it picks that tester. -1 means none.
        /// </summary>
        public int TesterIndex
        {
            get => testerIndex;
            set
            {
                testerIndex = value;
                Tester = value >= 0 && value < Testers.Count ? Testers[value] : null;
            }
        }

        /// <summary>
        /// The tester the test runs with; null runs it through the station.
        /// </summary>
        public InspectionTester Tester { get; set; }

        public TestBase Test { get; set; }

        /// <summary>
        /// True for the brake test; with includeBrakeTesterTests also for the suspension and side
        /// slip tests, which run on the brake tester too.
        /// </summary>
        public bool IsBraketest(bool includeBrakeTesterTests)
        {
            return ID == TestType.Brake
                || (includeBrakeTesterTests && (ID == TestType.Suspension || ID == TestType.Sideslip));
        }

        /// <summary>
        /// Keeps the testers of the list that can run this test and picks the one whose name the
        /// settings keep for this test, else the first.
        /// </summary>
        public Task SelectAvailableTesters(List<InspectionTester> testers)
        {
            Testers = (testers ?? new List<InspectionTester>()).Where(t => t.CanTest(ID)).ToList();
            TesterNames = Testers.Select(t => t.BluetoothName).ToList();

            string storedName = null;
            CoreControl.appControl?.Settings?.TesterName?.TryGetValue(ID, out storedName);
            var index = storedName == null ? -1 : TesterNames.IndexOf(storedName);
            TesterIndex = index >= 0 ? index : (Testers.Count > 0 ? 0 : -1);

            OnStatusChanged?.Invoke();
            return Task.CompletedTask;
        }
    }
}

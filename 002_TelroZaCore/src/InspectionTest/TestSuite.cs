using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroZa.Core.InspectionTest
{
    /// <summary>
    /// The tests a vehicle can have, one slot per test type, with the status the station last sent
    /// for the current vehicle.
    /// </summary>
    public class TestSuite : List<TestSlot>
    {
        /// <summary>
        /// Every test type with a test of its own; NA and RPM are not tests.
        /// </summary>
        public TestSuite()
        {
            foreach (TestType type in Enum.GetValues(typeof(TestType)))
            {
                if (type != TestType.NA && type != TestType.RPM)
                {
                    Add(new TestSlot(type));
                }
            }
        }

        /// <summary>
        /// Takes the status bytes and results of a test status from the station. A status byte is
        /// the TestStatus value (0 none, 1 possible, 2 required, 3 running, 4 done). Emission shows
        /// the gas or smoke test, whichever the station asks for; the visual slot follows the first
        /// visual template.
        /// </summary>
        public void Load(TCurrentTest test)
        {
            foreach (var slot in this)
            {
                slot.Status = (TestStatus)StatusByte(test, slot.ID);
                slot.PassFail = Result(test.PassFail, slot.ID);
            }
        }

        /// <summary>
        /// In demo and stand-alone mode there is no station to say which tests the vehicle needs,
        /// so every test is offered as possible; disabling takes them away again.
        /// </summary>
        public void EnableDemoTests(bool enable)
        {
            foreach (var slot in this)
            {
                slot.Status = enable ? TestStatus.possible : TestStatus.NA;
            }
        }

        /// <summary>
        /// Fills each slot's testers from the paired testers the app control listed
        /// (CoreControl.AvailableTesters), the slot keeping those that can run it; with visible
        /// false every slot's tester list is emptied.
        /// </summary>
        public async void SetVisibleTesters(bool visible)
        {
            var testers = visible ? CoreControl.appControl?.AvailableTesters : null;
            foreach (var slot in this.ToList())
            {
                await slot.SelectAvailableTesters(testers);
            }
        }

        private static byte StatusByte(TCurrentTest test, TestType type)
        {
            switch (type)
            {
                case TestType.Brake: return test.BTStatus;
                case TestType.Suspension: return test.SuspensionStatus;
                case TestType.Sideslip: return test.SideSlipStatus;
                case TestType.Headlight: return test.HeadLightStatus;
                case TestType.Emission: return Math.Max(test.GasStatus, test.SmokeStatus);
                case TestType.Smoke: return test.SmokeStatus;
                case TestType.Gas: return test.GasStatus;
                case TestType.Noise: return test.NoiseStatus;
                case TestType.Speed: return test.SpeedStatus;
                case TestType.OBD: return test.OBDStatus;
                case TestType.TyreLoadIndex: return test.TyreLoadIndexStatus;
                case TestType.TyrePressure: return test.TyrePressuresStatus;
                case TestType.TyreWear: return test.TreadWearStatus;
                case TestType.Visual: return test.VI1Status;
                case TestType.Tint: return test.TintStatus;
                case TestType.Tacho: return test.TachoStatus;
                default: return 0;
            }
        }

        private static PassFailResultValue Result(PassFailStatus passFail, TestType type)
        {
            switch (type)
            {
                case TestType.Brake: return passFail.Braketest.result;
                case TestType.Suspension: return passFail.Suspension.result;
                case TestType.Sideslip: return passFail.Sideslip.result;
                case TestType.Headlight: return passFail.Headlight.result;
                case TestType.Emission:
                case TestType.Smoke:
                case TestType.Gas: return passFail.Emission.result;
                case TestType.Noise: return passFail.Noise.result;
                case TestType.Speed: return passFail.Speed.result;
                case TestType.OBD: return passFail.OBD.result;
                case TestType.TyreLoadIndex: return passFail.TyreLoadIndex.result;
                case TestType.TyrePressure: return passFail.TyrePressure.result;
                case TestType.TyreWear: return passFail.ThreadWear.result;
                case TestType.Visual: return passFail.Visual.result;
                case TestType.Tint: return passFail.Tint.result;
                case TestType.Tacho: return passFail.Tacho.result;
                default: return PassFailResultValue.none;
            }
        }
    }
}

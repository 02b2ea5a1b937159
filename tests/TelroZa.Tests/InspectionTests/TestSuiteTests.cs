/*
 * Checks four things: how TestSuite turns a TCurrentTest's status bytes into slot statuses, how
 * demo mode opens or closes every slot, how a TestSlot filters testers by test type, and that text
 * for the station stays one byte per character.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.VisualInspection;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    public class TestSuiteTests
    {
        [Fact]
        public void TheStationsStatusBytes_BecomeEachTestsStatus_AndEmissionFollowsTheSmokeOrGasTest()
        {
            var suite = new TestSuite();
            // Byte 2 reads as required, 4 as done, 3 as running and 1 as possible. Gas is left
            // unset and comes out NA.
            var status = new TCurrentTest { BTStatus = 2, HeadLightStatus = 4, SmokeStatus = 3, VI1Status = 1 };
            status.PassFail.Headlight.TryParse((byte)PassFailResultValue.failed);

            suite.Load(status);

            TestSlot Slot(TestType type) => suite.Single(s => s.ID == type);
            Assert.Equal(TestStatus.required, Slot(TestType.Brake).Status);
            Assert.Equal(TestStatus.done, Slot(TestType.Headlight).Status);
            Assert.Equal(PassFailResultValue.failed, Slot(TestType.Headlight).PassFail);
            Assert.Equal(TestStatus.running, Slot(TestType.Smoke).Status);
            // Emission copies the status of the smoke test, which is the one running here.
            Assert.Equal(TestStatus.running, Slot(TestType.Emission).Status);
            Assert.Equal(TestStatus.NA, Slot(TestType.Gas).Status);
            Assert.Equal(TestStatus.possible, Slot(TestType.Visual).Status);
            // NA and RPM exist in TestType but get no slot.
            Assert.DoesNotContain(suite, s => s.ID == TestType.NA || s.ID == TestType.RPM);
        }

        [Fact]
        public void WithoutAStation_DemoModeOffersEveryTest()
        {
            var suite = new TestSuite();
            var notified = 0;
            // Only the first slot is watched, so a single call proves that enabling notifies it
            // once.
            suite[0].OnStatusChanged = () => notified++;

            suite.EnableDemoTests(true);
            Assert.All(suite, s => Assert.Equal(TestStatus.possible, s.Status));
            Assert.Equal(1, notified);

            suite.EnableDemoTests(false);
            Assert.All(suite, s => Assert.Equal(TestStatus.NA, s.Status));
        }

        [Fact]
        public async Task ASlotKeepsOnlyTheTestersThatCanRunItsTest_AndPicksOne()
        {
            // A CoreControl is constructed before the slot is used; the instance is not kept.
            new CoreControl();
            var slot = new TestSlot(TestType.Headlight);
            var testers = new List<InspectionTester>
            {
                new InspectionTester("CA32", "Gas", "BM CA32-01", "", ConnectionProtocol.Bluetooth, TestType.Gas),
                new InspectionTester("CA25", "Headlight", "BM CA25-01", "", ConnectionProtocol.Bluetooth, TestType.Headlight),
            };

            await slot.SelectAvailableTesters(testers);

            // Only the headlight tester is kept, and it is listed by its third constructor
            // argument.
            Assert.Equal(new[] { "BM CA25-01" }, slot.TesterNames);
            Assert.Equal(0, slot.TesterIndex);
            Assert.Equal("CA25", slot.Tester.Code);
            // An index of -1 selects no tester.
            slot.TesterIndex = -1;
            Assert.Null(slot.Tester);
        }

        [Fact]
        public void TextForTheStationKeepsItsLength_OneByteACharacter()
        {
            var text = "Rød bil ő €";

            var sent = UnicodeHelper.UnicodeToAscii(text);

            // ø fits in one byte and stays, ő becomes its base letter o, and € becomes ?. The
            // length is unchanged.
            Assert.Equal("Rød bil o ?", sent);
            Assert.All(sent, c => Assert.True(c <= 0xFF));
        }
    }
}

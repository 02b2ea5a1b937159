/*
 * Checks HeadlightViewModel against recording fakes. A save stores only the lamps that were
 * written to and sends one HeadLightLog packet, which is unpacked by hand here. Clear resets the
 * values but keeps each record object and its lamp code. Each test calls TestLocator.Set first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.HeadlightTest;
using Xunit;

namespace TelroZa.Tests.InspectionTests
{
    public class HeadlightViewModelTests
    {
        /// <summary>
        /// Thirty-eight characters with the braces, which is the length the packet check takes from
        /// the front.
        /// </summary>
        private const string TestGuid = "{11111111-2222-3333-4444-555555555555}";

        [Fact]
        public async Task AMeasuredLampIsSavedAndSentWithTheTestersVerdict_AndLampsNotMeasuredAreLeftOut()
        {
            TestLocator.Set();
            var app = new CoreControl();
            app.CurrentTest = new TCurrentTest { GUID = TestGuid };
            var (udp, station) = RecordingFake<IConnectionUDP>.Create();
            app.UDP = udp;
            var (dataService, store) = RecordingFake<IDataService>.Create();
            var model = new HeadlightViewModel(dataService, null, null);
            Assert.False(model.HasChanges);

            // What a tester driver writes for the left low beam it judged out of its limits.
            model.LowBeamLeft.Intensity = 12.5;
            model.LowBeamLeft.YawAngle = -3.0;
            model.LowBeamLeft.Evaluation = 1;
            Assert.True(model.HasChanges);

            await model.SaveHeadlightTest();

            var saved = store.CallsTo(nameof(IDataService.AddLightRecordAsync)).Select(a => (LightRecord)a[0]).ToList();
            Assert.Same(model.LowBeamLeft, Assert.Single(saved));
            Assert.Equal(TestGuid, saved[0].TestGUID);

            // Only the four-argument Send that carries HeadLightLog and a string payload is the
            // log packet; other sends are ignored.
            var sent = station.CallsTo(nameof(IConnectionUDP.Send))
                .Where(a => a.Length == 4 && a[1] is CommSend send && send == CommSend.HeadLightLog && a[2] is string)
                .Select(a => (string)a[2]);
            // Each character of the payload stands for one byte.
            var bytes = Assert.Single(sent).Select(c => (byte)c).ToArray();
            Assert.Equal(TestGuid, new string(bytes.Take(38).Select(b => (char)b).ToArray()));

            // Only lengths matter here, so DateTime.Now just supplies the eight-character width of
            // a Delphi time. The header is three GUID fields, three times and one byte.
            var header = TestGuid.Length + MyVar.UserGuid.Length + MyVar.EmptyGuid.Length
                + 2 * StringLib.ConvertToDelphiTime(DateTime.Now).Length
                + StringLib.ConvertToDelphiTime(TimeSpan.Zero).Length
                + 1;
            // A count of one record proves that the lamps left untouched were not packed.
            Assert.Equal(1, BitConverter.ToInt32(bytes, header));
            var record = header + 4;
            Assert.Equal(0x03, bytes[record]);                          // low beam left
            // Evaluation is two bytes, high byte first, at offsets 3 and 4 of the record.
            Assert.Equal(1, (bytes[record + 3] << 8) | bytes[record + 4]); // failed
            Assert.Equal(12.5, BitConverter.ToDouble(bytes, record + 5));
            // The record is five bytes followed by fourteen doubles, and the packet ends there.
            Assert.Equal(bytes.Length, record + 5 + 14 * 8);
            Assert.False(model.HasChanges);
        }

        [Fact]
        public void ClearEmptiesTheRecordsButKeepsTheLampCodesTheDriversLookThemUpBy()
        {
            TestLocator.Set();
            var (dataService, _) = RecordingFake<IDataService>.Create();
            var model = new HeadlightViewModel(dataService, null, null);
            var record = model.FogRight;
            record.Glare = 0.8;
            record.Evaluation = 1;

            model.Clear();

            // The same instance stays in place, so anything holding FogRight keeps a live
            // reference.
            Assert.Same(record, model.FogRight);
            Assert.Equal(0x06, record.TypeOfLight);
            Assert.Equal(0, record.Glare);
            Assert.Equal(0, record.Evaluation);
            Assert.False(model.HasChanges);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Devices;
using Xunit;

namespace TelroZa.Tests.Settings
{
    public class X010ToolsTests
    {
        /// <summary>The X010 stand-in, keeping every byte the app wrote to it.</summary>
        private sealed class X010Link : X010Tester
        {
            private readonly List<byte> written = new List<byte>();

            public X010Link() : base(new[] { "--bf-left", "250", "--bf-right", "230", "--config", "0=1,70=3,130=200" })
            {
            }

            public bool Wrote(params byte[] frame)
            {
                lock (written)
                {
                    return BitConverter.ToString(written.ToArray()).Contains(BitConverter.ToString(frame));
                }
            }

            protected override void Received(byte[] chunk)
            {
                lock (written)
                {
                    written.AddRange(chunk);
                }
                base.Received(chunk);
            }
        }

        /// <summary>
        /// The X010 brake test started as its page starts it, on the stand-in's Bluetooth link.
        /// </summary>
        private static void StartX010(BraketestSession session)
        {
            var page = session.StartBrakeTest<X010BrakeTestViewModel>(BrakeSystemIdentifier.X010);
            Assert.True(session.Until(() => page.X010RTBase.BfL == 250));
        }

        /// <summary>The sessions in the store, read off the main thread.</summary>
        private static RecordSession[] Stored(IDataService data)
        {
            return Task.Run(() => data.GetAllRecordSessions()).Result.ToArray();
        }

        /// <summary>
        /// The address page shows the value the tester's configuration holds; a value accepted is
        /// written to the tester, and the configuration is saved to the app's storage.
        /// </summary>
        [Fact]
        public void AnX010AddressValueAcceptedIsWrittenToTheTesterAndTheConfigSaved()
        {
            using (var session = new BraketestSession(new X010Link(), "BM X010-01", TestType.Brake))
            {
                StartX010(session);
                // The tester's configuration read as the brake tester's config page reads it.
                BrakeTest x010 = session.App.AppControl.X010;
                x010.Communication.RequestBTConfig();
                Assert.True(session.Until(() => x010.TesterConfig.GetValueAtAdr(130) == 200));
                var addresses = (X010AddressViewModel)session.App.Resolve<IX010AddressViewModel>();
                Assert.Equal(193, addresses.AddressList.Count);
                // Address 0 is selected on opening and shows the value the tester holds for it.
                Assert.Equal("1", addresses.Value);

                addresses.HardwareAddressHigh = 7;
                addresses.HardwareAddressLow = 0;
                Assert.Equal("3", addresses.Value);
                addresses.Value = "2";
                Assert.Null(addresses.ErrorMessage);
                addresses.AcceptCommand.Execute(null);
                Assert.True(session.Until(() => ((X010Link)session.Tester).Wrote(0x0A, 0x0A, 2, 0x5D, 70, 2)));

                addresses.SaveConfigCommand.Execute(null);
                string file = Path.Combine(session.App.DataFolder, "share", "X010Config.cfg");
                Assert.True(session.Until(() => File.Exists(file)));
                byte[] saved = File.ReadAllBytes(file);
                Assert.Equal(195 * 2, saved.Length);
                Assert.Equal(200, BitConverter.ToUInt16(saved, 130 * 2));
            }
        }

        /// <summary>
        /// The tester's realtime frames recorded, the session stored with its frames, renamed,
        /// listed and loaded again on a new recorder page, played back to the end and deleted.
        /// </summary>
        [Fact]
        public void ASessionRecordedFromTheTesterIsStoredRenamedPlayedBackAndDeleted()
        {
            using (var session = new BraketestSession(new X010Link(), "BM X010-01", TestType.Brake))
            {
                StartX010(session);
                CoreControl app = session.App.AppControl;
                var data = session.App.Resolve<IDataService>();
                // No page or registration builds the recorder's view model; it is made from the app's parts.
                var recorder = new TestRecorderViewModel(app.X010, app.Recorder, data);

                recorder.RecordCommand.Execute(null);
                Assert.True(session.Until(() => recorder.CurrentSession.Data.Count >= 3));
                recorder.StopCommand.Execute(null);
                int packets = recorder.CurrentSession.Data.Count;
                recorder.SaveCommand.Execute(null);
                Assert.True(session.Until(() => recorder.IsDeleteEnabled));
                recorder.RenameCommand.Execute(null);
                recorder.CurrentSession.Name = "Front axle";
                recorder.RenameCommand.Execute(null);
                Assert.False(recorder.CurrentSession.EditMode);
                Assert.True(session.Until(() => Stored(data).Any(s => s.Name == "Front axle")));

                var reopened = new TestRecorderViewModel(app.X010, app.Recorder, data);
                Assert.True(session.Until(() => reopened.Sessions.Count == 1));
                Assert.Equal("Front axle", reopened.Sessions[0].Name);
                reopened.CurrentSession = reopened.Sessions[0];
                reopened.LoadCommand.Execute(null);
                Assert.True(session.Until(() => reopened.CurrentSession.Data.Count == packets));
                reopened.PlayCommand.Execute(null);
                Assert.True(reopened.IsPauseEnabled);
                Assert.True(session.Until(() => reopened.IsPlayEnabled, 250 * packets + 2000));
                Assert.Equal(1.0, reopened.PlayProgress);

                reopened.DeleteCommand.Execute(null);
                Assert.Empty(reopened.Sessions);
                Assert.True(session.Until(() => Stored(data).Length == 0));
            }
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Models;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    public class TestRecorderTests
    {
        /// <summary>
        /// An X010 realtime frame as the station relays it (little-endian words): brake force left
        /// at 9, tick at 23.
        /// </summary>
        private static byte[] X010Frame(int brakeForceLeft, int tick)
        {
            byte[] data = new byte[64];
            data[9] = (byte)(brakeForceLeft & 0xFF);
            data[10] = (byte)(brakeForceLeft >> 8);
            data[23] = (byte)(tick & 0xFF);
            data[24] = (byte)(tick >> 8);
            return data;
        }

        /// <summary>
        /// The X010 brake test takes at most one frame per 200 ms, so frames are fed further apart.
        /// </summary>
        private static void Feed(X010Braketest braketest, byte[] frame)
        {
            Thread.Sleep(230);
            braketest.ReceiveRealtimeData(frame, true);
        }

        [Fact]
        public void RecordedTesterTrafficIsPlayedBackIntoTheX010BrakeTest()
        {
            CoreControl appControl = BraketestFakes.NewAppControl();
            var communication = new CommunicationBrakeTester(BrakeSystemIdentifier.X010, new BraketestFakes.UdpConnection());
            var braketest = new X010Braketest(communication, null, new ImmediateDispatcher(), null);
            appControl.X010 = braketest;
            TestRecorder recorder = appControl.Recorder;
            var played = new List<RecordedData>();
            recorder.OnRecordedData += data => { if (data != null) played.Add(data); };

            // The first frame a brake test gets only starts its 200 ms clock.
            Feed(braketest, X010Frame(50, 100));
            recorder.Record();
            Assert.Equal(TestRecorder.RecorderActivity.recording, recorder.Activity);
            Feed(braketest, X010Frame(100, 1));
            Feed(braketest, X010Frame(200, 2));
            recorder.Stop();

            Assert.Equal(TestRecorder.RecorderActivity.idle, recorder.Activity);
            Assert.Equal(2, recorder.CurrentSession.Data.Count);
            Assert.Equal(new[] { 0, 1 }, new[] { recorder.CurrentSession.Data[0].SequenceNo, recorder.CurrentSession.Data[1].SequenceNo });
            Assert.True(recorder.SaveEnabled);
            Assert.True(recorder.PlayEnabled);
            Assert.False(recorder.DeleteEnabled);

            // Live traffic after the recording moves the value on.
            Feed(braketest, X010Frame(300, 3));
            Assert.Equal(300, braketest.GetRTX010().BfL);

            played.Clear();
            recorder.Rewind();
            Thread.Sleep(230);
            recorder.Play();
            Assert.Equal(TestRecorder.RecorderActivity.playing, recorder.Activity);
            for (int i = 0; i < 40 && recorder.Activity == TestRecorder.RecorderActivity.playing; i++)
            {
                Thread.Sleep(100);
            }

            Assert.Equal(TestRecorder.RecorderActivity.idle, recorder.Activity);
            Assert.Equal(2, played.Count);
            Assert.Same(recorder.CurrentSession.Data[1], recorder.CurrentData);
            // The first packet is the starting point; the second one reaches the brake test.
            Assert.Equal(200, braketest.GetRTX010().BfL);
        }
    }
}

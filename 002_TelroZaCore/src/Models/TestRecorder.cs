using System;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// Records the realtime packets of the X010 brake test into a RecordSession and plays a
    /// session back into it. While recording, X010BraketestBase hands every packet it decodes to
    /// Add. While playing, one packet is handed to CoreControl.X010 every 250 ms, which is slower
    /// than the 200 ms the brake test waits between two packets. Storing a session is left to the
    /// caller (IDataService); a session that has not been stored yet has Id 0.
    /// </summary>
    public class TestRecorder
    {
        /// <summary>
        /// idle comes first, so a new recorder is idle. A paused playback is idle too; it goes on
        /// from CurrentData.
        /// </summary>
        public enum RecorderActivity
        {
            idle,
            recording,
            playing
        }

        private static readonly TimeSpan PlayInterval = TimeSpan.FromMilliseconds(250);

        private readonly object sync = new object();
        private readonly ThreadPoolTimerWrapper playTimer;
        private RecordSession currentSession;
        private int playPosition;

        public event OnRecorderStatusChangedEventHandler OnStatusChanged;

        /// <summary>
        /// Raised for every packet recorded or played back, and with null when playback goes back
        /// to the start.
        /// </summary>
        public event Action<RecordedData> OnRecordedData;

        public TestRecorder()
        {
            playTimer = new ThreadPoolTimerWrapper(new TimerCallback(PlayTick), PlayInterval);
        }

        public RecorderActivity Activity { get; private set; } = RecorderActivity.idle;

        /// <summary>
        /// The packet recorded or played last; null before the first one.
        /// </summary>
        public RecordedData CurrentData { get; private set; }

        /// <summary>
        /// The session recorded, or chosen for playback. Choosing another session puts playback
        /// back to its start.
        /// </summary>
        public RecordSession CurrentSession
        {
            get => currentSession;
            set
            {
                lock (sync)
                {
                    if (currentSession != value)
                    {
                        currentSession = value;
                        playPosition = 0;
                        CurrentData = null;
                    }
                }
            }
        }

        private bool Idle => Activity == RecorderActivity.idle;
        private bool HasData => CurrentSession?.Data?.Count > 0;
        private bool Stored => CurrentSession != null && CurrentSession.Id != 0;

        public bool RecordEnabled => Idle;
        public bool PlayEnabled => Idle && HasData;
        public bool PauseEnabled => Activity == RecorderActivity.playing;
        public bool StopEnabled => !Idle;
        public bool SaveEnabled => Idle && HasData && !Stored;
        public bool LoadEnabled => Idle && Stored;
        public bool DeleteEnabled => Idle && Stored;

        /// <summary>
        /// Starts a new session, named after its start time.
        /// </summary>
        public void Record()
        {
            if (!RecordEnabled)
            {
                return;
            }
            DateTime now = DateTime.Now;
            CurrentSession = new RecordSession { StartTime = now, Name = now.ToString("yyyy-MM-dd HH:mm:ss") };
            Activity = RecorderActivity.recording;
            DoOnStatusChanged();
        }

        /// <summary>
        /// Stores a copy of the packet in the session being recorded; ignored when not recording.
        /// </summary>
        public void Add(byte[] data)
        {
            RecordedData recorded;
            lock (sync)
            {
                if (Activity != RecorderActivity.recording || data == null)
                {
                    return;
                }
                recorded = new RecordedData
                {
                    SequenceNo = CurrentSession.Data.Count,
                    Data = (byte[])data.Clone()
                };
                CurrentSession.Data.Add(recorded);
                CurrentData = recorded;
            }
            OnRecordedData?.Invoke(recorded);
        }

        /// <summary>
        /// Plays the current session from CurrentData on; at its end it starts again from the
        /// beginning.
        /// </summary>
        public void Play()
        {
            if (!PlayEnabled)
            {
                return;
            }
            lock (sync)
            {
                if (playPosition >= CurrentSession.Data.Count)
                {
                    playPosition = 0;
                    CurrentData = null;
                }
                Activity = RecorderActivity.playing;
            }
            playTimer.Start();
            DoOnStatusChanged();
        }

        /// <summary>
        /// Halts playback where it is.
        /// </summary>
        public void Pause()
        {
            if (Activity != RecorderActivity.playing)
            {
                return;
            }
            playTimer.Stop();
            Activity = RecorderActivity.idle;
            DoOnStatusChanged();
        }

        /// <summary>
        /// Ends recording, keeping the session to be saved, or ends playback and goes back to the
        /// start of the session.
        /// </summary>
        public void Stop()
        {
            RecorderActivity previous = Activity;
            playTimer.Stop();
            lock (sync)
            {
                if (previous == RecorderActivity.playing)
                {
                    playPosition = 0;
                    CurrentData = null;
                }
                Activity = RecorderActivity.idle;
            }
            if (previous != RecorderActivity.idle)
            {
                DoOnStatusChanged();
            }
        }

        /// <summary>
        /// Goes back to the start of the session, its packets in recorded order (a session read
        /// from the database gets them in any order).
        /// </summary>
        public void Rewind()
        {
            lock (sync)
            {
                playPosition = 0;
                CurrentData = null;
                CurrentSession?.Data?.Sort((a, b) => a.SequenceNo.CompareTo(b.SequenceNo));
            }
            OnRecordedData?.Invoke(null);
            DoOnStatusChanged();
        }

        private void PlayTick(object state)
        {
            RecordedData previous;
            RecordedData next;
            lock (sync)
            {
                if (Activity != RecorderActivity.playing)
                {
                    return;
                }
                if (CurrentSession == null || playPosition >= CurrentSession.Data.Count)
                {
                    playTimer.Stop();
                    Activity = RecorderActivity.idle;
                    next = null;
                }
                else
                {
                    next = CurrentSession.Data[playPosition++];
                }
                previous = CurrentData;
            }
            if (next == null)
            {
                DoOnStatusChanged();
                return;
            }

            // The X010 brake test drops a played packet whose tick equals the one of CurrentData,
            // so a packet is handed over before it becomes CurrentData. The first packet of a
            // session has nothing before it and only becomes CurrentData.
            if (previous != null)
            {
                DeliverToBraketest(next.Data);
            }
            CurrentData = next;
            OnRecordedData?.Invoke(next);
        }

        private void DeliverToBraketest(byte[] data)
        {
            X010BraketestBase braketest = CoreControl.appControl?.X010;
            if (braketest?.Communication?.Connection == null)
            {
                return;
            }
            // Byte order as CommunicationBrakeTester hands on the packets of this link.
            ConnectionProtocol protocol = braketest.Communication.Connection.Protocol;
            braketest.ReceiveRealtimeData(data, protocol == ConnectionProtocol.UDP || protocol == ConnectionProtocol.Tango);
        }

        private void DoOnStatusChanged()
        {
            OnStatusChanged?.Invoke();
        }
    }
}

// Stands in for the Capelec CAP 3200 opacimeter (CommCAP3200Smoke, tester code CA32 on the smoke
// test, Bluetooth name "BMSTCA32-..."), with the accelerations given on the command line. What the
// app writes and what the meter answers (frames as in Cap3200Link):
//   A 00        start the test   -> A; the accelerations follow, each after two status polls
//   E           data and status  -> E: live K at frame offset 2, flags 12, maximum RPM 17, idle RPM
//                                   22, RPM of the acceleration 27, oil temperature 32 (each 5
//                                   characters, right-aligned) and the request bits at 37: 0x01
//                                   the text changed, 0x08 an acceleration result is ready, 0x80
//                                   the test result is ready
//   F           keyboard status  -> F: key set 0xFF (STOP RPM DYS OK), status 0 and two lines of text
//   z           acceleration time -> z: the time in its last 5 characters
//   T           acceleration result -> T: the K value in its last 5 characters, " ----" when no
//                                   result waits
//   r           test result      -> r; the test is over
//   y limits    the limits "K FAST OIL-FLAG OIL MIN-FLAG MIN MAX-FLAG MAX" -> y
//   J key, Z, Q (quit, ends the test) -> the same letter
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace TelroZa.Devices.Smoke
{
    [Kind("cap3200smoke", "[--port N] [--gap MS] [--idle-rpm N] [--max-rpm N] [--acc-time S] [--oil C] "
        + "--acc K[:MAXRPM[:TIME]] ...  the CAP 3200 opacimeter; after the start one acceleration result per "
        + "--acc, then the test result")]
    public sealed class Cap3200SmokeMeter : Cap3200Link
    {
        private const byte TextChanged = 0x01, AccelerationReady = 0x08, ResultReady = 0x80;
        private const int PollsBetweenAccelerations = 2;

        private readonly List<(double K, double MaxRpm, double Time)> accelerations = new List<(double, double, double)>();
        private readonly List<string> limits = new List<string>();
        private readonly List<int> keys = new List<int>();
        private readonly double idleRpm;
        private readonly double oil;
        private bool started;
        private int acceleration;
        private int polls;
        private bool ready;
        private bool textChanged;
        private string line1 = "", line2 = "";
        private bool finished;

        public Cap3200SmokeMeter(string[] args) : base(args)
        {
            idleRpm = Number("idle-rpm", 800);
            oil = Number("oil", 80);
            double maxRpm = Number("max-rpm", 4500);
            double time = Number("acc-time", 0.8);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--acc")
                {
                    string[] part = args[i + 1].Split(':');
                    accelerations.Add((Parse(part[0]), part.Length > 1 ? Parse(part[1]) : maxRpm, part.Length > 2 ? Parse(part[2]) : time));
                }
            }
            if (accelerations.Count == 0)
            {
                throw new ArgumentException("--acc is needed");
            }
        }

        /// <summary>The limit texts the app sent (y commands).</summary>
        public IReadOnlyList<string> Limits
        {
            get
            {
                lock (limits)
                {
                    return limits.ToArray();
                }
            }
        }

        /// <summary>The keys the app pressed (J command codes).</summary>
        public IReadOnlyList<int> Keys
        {
            get
            {
                lock (keys)
                {
                    return keys.ToArray();
                }
            }
        }

        /// <summary>True once the app has read the test result.</summary>
        public bool Finished => Volatile.Read(ref finished);

        protected override void Answer(byte letter, byte[] data)
        {
            switch ((char)letter)
            {
                case 'A':
                    started = true;
                    acceleration = 0;
                    polls = 0;
                    ready = false;
                    Volatile.Write(ref finished, false);
                    Show("FREE ACCELERATION", "1/" + accelerations.Count);
                    Reply(Frame('A', new byte[0]));
                    break;
                case 'E':
                    Reply(Frame('E', Status()));
                    break;
                case 'F':
                    textChanged = false;
                    Reply(TextFrame('F', 0xFF, 0, line1, line2));
                    break;
                case 'z':
                    Reply(Frame('z', Encoding.ASCII.GetBytes(Field(accelerations[Math.Min(acceleration, accelerations.Count - 1)].Time, 5, 2))));
                    break;
                case 'T':
                    Reply(Frame('T', Encoding.ASCII.GetBytes(ready ? Field(accelerations[acceleration].K, 5, 2) : " ----")));
                    if (ready)
                    {
                        ready = false;
                        acceleration++;
                        polls = 0;
                        Show("IDLE SPEED", acceleration < accelerations.Count ? "WAIT" : "RESULT");
                    }
                    break;
                case 'r':
                    started = false;
                    Volatile.Write(ref finished, true);
                    Reply(Frame('r', new byte[0]));
                    break;
                case 'y':
                    lock (limits)
                    {
                        limits.Add(Encoding.ASCII.GetString(data));
                    }
                    Reply(Frame('y', new byte[0]));
                    break;
                case 'J':
                    if (data.Length > 0)
                    {
                        lock (keys)
                        {
                            keys.Add(data[0]);
                        }
                    }
                    Reply(Frame('J', new byte[0]));
                    break;
                case 'Q':
                    started = false;
                    ready = false;
                    Reply(Frame('Q', new byte[0]));
                    break;
                default:
                    Reply(Frame((char)letter, new byte[0]));
                    break;
            }
        }

        private void Show(string first, string second)
        {
            line1 = first;
            line2 = second;
            textChanged = true;
        }

        /// <summary>
        /// The data of an E answer (frame offsets 2 to 37). While the test runs, each poll brings
        /// the next acceleration nearer; its result is ready until the app reads it.
        /// </summary>
        private byte[] Status()
        {
            byte bits = 0;
            if (started && !ready && acceleration < accelerations.Count && ++polls > PollsBetweenAccelerations)
            {
                ready = true;
                Show("FREE ACCELERATION", (acceleration + 1) + "/" + accelerations.Count);
            }
            var current = ready ? accelerations[acceleration] : (K: 0.0, MaxRpm: 0.0, Time: 0.0);
            if (textChanged)
            {
                bits |= TextChanged;
            }
            if (ready)
            {
                bits |= AccelerationReady;
            }
            if (started && acceleration >= accelerations.Count)
            {
                bits |= ResultReady;
            }

            var text = new StringBuilder();
            text.Append(Field(current.K, 5, 2));            // live K
            text.Append(' ', 5);
            text.Append(Field(0, 5, 0));                    // flags
            text.Append(Field(current.MaxRpm, 5, 0));       // maximum RPM
            text.Append(Field(idleRpm, 5, 0));              // idle RPM
            text.Append(Field(current.MaxRpm, 5, 0));       // RPM of the acceleration
            text.Append(Field(oil, 5, 0));                  // oil temperature
            byte[] data = new byte[36];
            Encoding.ASCII.GetBytes(text.ToString()).CopyTo(data, 0);
            data[35] = bits;
            return data;
        }
    }
}

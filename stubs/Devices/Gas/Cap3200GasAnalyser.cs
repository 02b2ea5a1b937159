// Stands in for the Capelec CAP 3200 exhaust-gas analyser (CommCAP3200Gas, tester code CA32,
// Bluetooth name "BMSTCA32-..."), with the readings given on the command line. What the app writes
// and what the analyser answers (frames as in Cap3200Link):
//   B 01        start            -> B (started)
//   L           data and status  -> L: HC at frame offset 2, CO 7, CO2 12, O2 17, NOX 22, RPM 27,
//                                   lambda 37 (each 5 characters, right-aligned), the error bytes
//                                   at 47-51; bit 3 of the fourth (offset 50) is set while the
//                                   pump is off
//   N           keyboard status  -> N: key set 0x0C (ESC RPM NOX OK), status 0 and two lines of
//                                   text, the reading's label and "PRESS OK"
//   I key       a key (1 ESC, 2 PRINT, 3 RPM, 4 OK, 5 M, 6 UP, 7 DOWN) -> I; OK goes on to the next
//                                   reading
//   C           zero             -> C
//   P           pump on/off      -> P, the pump (off when the link comes up) is switched
//   Q           quit             -> Q (stopped)
// --spoil N sends the first N L answers with a wrong check byte.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace TelroZa.Devices.Gas
{
    [Kind("cap3200gas", "[--port N] [--gap MS] [--spoil N] --reading HC:CO:CO2:O2:NOX:RPM:LAMBDA[:LABEL] ...  "
        + "the CAP 3200 gas analyser; shows the first reading, the OK key goes on to the next; --spoil N sends "
        + "the first N readings with a wrong check byte")]
    public sealed class Cap3200GasAnalyser : Cap3200Link
    {
        private const byte OkKey = 4;
        private const byte PumpOffBit = 0x08;

        private readonly List<(double[] Values, string Label)> readings = new List<(double[], string)>();
        private readonly List<int> keys = new List<int>();
        private int spoil;
        private int reading;
        private int readingsSent;
        private bool pumpOn;

        public Cap3200GasAnalyser(string[] args) : base(args)
        {
            spoil = (int)Number("spoil", 0);
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--reading")
                {
                    string[] part = args[i + 1].Split(':');
                    var values = new double[7];
                    for (int v = 0; v < values.Length; v++)
                    {
                        values[v] = Parse(part[v]);
                    }
                    readings.Add((values, part.Length > 7 ? part[7] : "READING " + (readings.Count + 1)));
                }
            }
            if (readings.Count == 0)
            {
                throw new ArgumentException("--reading is needed");
            }
        }

        /// <summary>The keys the app pressed (I command codes).</summary>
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

        /// <summary>How many readings (L answers) went out, spoiled ones included.</summary>
        public int ReadingsSent => Volatile.Read(ref readingsSent);

        protected override void Connected()
        {
            base.Connected();
            pumpOn = false;
        }

        protected override void Answer(byte letter, byte[] data)
        {
            switch ((char)letter)
            {
                case 'L':
                    Reply(Frame('L', Readings(), spoil > 0));
                    if (spoil > 0)
                    {
                        spoil--;
                    }
                    Interlocked.Increment(ref readingsSent);
                    break;
                case 'N':
                    Reply(TextFrame('N', 0x0C, 0, readings[reading].Label, "PRESS OK"));
                    break;
                case 'I':
                    if (data.Length > 0)
                    {
                        lock (keys)
                        {
                            keys.Add(data[0]);
                        }
                        if (data[0] == OkKey && reading < readings.Count - 1)
                        {
                            reading++;
                        }
                    }
                    Reply(Frame('I', new byte[0]));
                    break;
                case 'P':
                    pumpOn = !pumpOn;
                    Reply(Frame('P', new byte[0]));
                    break;
                case 'B':
                case 'C':
                case 'Q':
                    Reply(Frame((char)letter, new byte[0]));
                    break;
            }
        }

        /// <summary>The data of an L answer: the fields from frame offset 2 to 51.</summary>
        private byte[] Readings()
        {
            double[] v = readings[reading].Values;
            var text = new StringBuilder();
            text.Append(Field(v[0], 5, 0));         // HC, ppm
            text.Append(Field(v[1], 5, 2));         // CO, %
            text.Append(Field(v[2], 5, 2));         // CO2, %
            text.Append(Field(v[3], 5, 2));         // O2, %
            text.Append(Field(v[4], 5, 0));         // NOX, ppm
            text.Append(Field(v[5], 5, 0));         // RPM
            text.Append(' ', 5);
            text.Append(Field(v[6], 5, 3));         // lambda
            text.Append(' ', 5);
            byte[] data = new byte[50];
            Encoding.ASCII.GetBytes(text.ToString()).CopyTo(data, 0);
            // Error bytes 1 to 5 at frame offsets 47 to 51.
            data[48] = pumpOn ? (byte)0 : PumpOffBit;
            return data;
        }
    }
}

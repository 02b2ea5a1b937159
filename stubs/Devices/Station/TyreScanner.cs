// Stands in for the tyre tread scanners behind the station PC (the SigmaVision handheld scanners
// and the in-ground scanner): the station's answers to the app's tyre messages (240,
// Request_HandheldSigmaVision), as CommunicationHost.ReceiveTyreData and the tyre view models read
// them. Every request starts with its command as a 4-byte int; every answer is a 240 message whose
// data starts with the command it answers. The scanner set-up, the scanners and the scans come from
// the "tyres" part of the station's data file. The station holds one (new TyreScanner(dataFile))
// and answers a 240 request by sending each message Answer(request data) gives, as type 240.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace TelroZa.Devices.Station
{
    /// <summary>
    /// The tyre part of the station. Answer takes the data of one 240 request and gives the data
    /// of the 240 messages to send back (none for a request the scanner side only takes note of).
    /// </summary>
    public sealed class TyreScanner
    {
        /// <summary>The value a groove field holds when the scanner found no groove there.</summary>
        public const double Unused = 777.7;

        // Commands (TyreTreadCommands).
        private const int Settings = 0;
        private const int ScanRequest = 1;
        private const int ScanPoll = 2;
        private const int AcquirePoll = 7;
        private const int ConnectPoll = 9;
        private const int InGroundRequest = 20;
        private const int MaskPoll = 21;
        private const int MaskReply = 22;
        private const int TyreRequest = 23;
        private const int TyreReply = 24;

        private const int TextLength = 256;

        private readonly List<(int Command, byte[] Data)> received = new List<(int, byte[])>();
        private readonly Dictionary<(int, int, int), int> scanNumber = new Dictionary<(int, int, int), int>();
        private readonly Dictionary<int, int> inGroundScanNumber = new Dictionary<int, int>();
        private string requestedScanner = string.Empty;

        /// <summary>1 handheld, 2 in-ground (TyreScannerType); 0 manual entry.</summary>
        public int ScannerType { get; set; }
        public int Units { get; set; }
        public int ScanDirection { get; set; }
        public int ShowScanDataTime { get; set; }

        /// <summary>Wear classes by vehicle class: winter possible, then summer legal and warning, winter legal and warning.</summary>
        public Dictionary<int, (bool WinterPossible, double SummerLegal, double SummerWarning, double WinterLegal, double WinterWarning)> Classes { get; }
            = new Dictionary<int, (bool, double, double, double, double)>();

        /// <summary>The handheld scanners the scan server finds.</summary>
        public List<string> Handhelds { get; } = new List<string>();

        public int Battery { get; set; }

        /// <summary>
        /// The scans per tyre (axle, side 0 left 1 right, position 1 outer 2 inner), in the order
        /// the tyre is scanned: the groove depths, the mean depth and the side slip. A tyre scanned
        /// again (a retry) gets its next scan; the last one repeats.
        /// </summary>
        public Dictionary<(int Axle, int Side, int Position), List<(double[] Depths, double Mean, double SideSlip)>> Scans { get; }
            = new Dictionary<(int, int, int), List<(double[], double, double)>>();

        /// <summary>The in-ground tyre mask per axle: 128 left outer, 64 left inner, 2 right inner, 1 right outer.</summary>
        public Dictionary<int, int> Masks { get; } = new Dictionary<int, int>();

        /// <summary>The requests received, each as its command and its whole data.</summary>
        public IReadOnlyList<(int Command, byte[] Data)> Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads the "tyres" part of the station's data file; without it the station has no
        /// scanner (manual entry):
        /// "tyres": { "scanner": "handheld" | "inground", "units": "mm" | "inches", "direction": 0,
        /// "showTime": 3, "battery": 80, "handhelds": ["SERIAL", ...],
        /// "classes": [{ "class": 30, "winter": true, "summerLegal": 1.6, "summerWarning": 3.0,
        /// "winterLegal": 3.0, "winterWarning": 4.0 }],
        /// "scans": [{ "axle": 1, "side": 0, "position": 1, "depths": [6.1, 5.8], "mean": 5.9,
        /// "sideSlip": 2 }] (side 0 left, 1 right; position 1 outer, 2 inner; up to eight grooves
        /// from a handheld, ten from the in-ground scanner; a tyre listed again has that scan when
        /// it is scanned again),
        /// "masks": [{ "axle": 1, "mask": 129 }] (the in-ground tyre mask per axle) }.
        /// </summary>
        public TyreScanner(string dataFile)
            : this(Get(JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement, "tyres"))
        {
        }

        public TyreScanner(JsonElement tyres)
        {
            if (tyres.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            string scanner = Text(tyres, "scanner");
            ScannerType = scanner == "handheld" ? 1 : scanner == "inground" ? 2 : 0;
            Units = Text(tyres, "units") == "inches" ? 1 : 0;
            ScanDirection = (int)Number(tyres, "direction");
            ShowScanDataTime = (int)Number(tyres, "showTime");
            Battery = (int)Number(tyres, "battery");
            Handhelds.AddRange(List(tyres, "handhelds").Select(h => h.GetString()));
            foreach (JsonElement c in List(tyres, "classes"))
            {
                Classes[(int)Number(c, "class")] = (Get(c, "winter").ValueKind == JsonValueKind.True, Number(c, "summerLegal"),
                    Number(c, "summerWarning"), Number(c, "winterLegal"), Number(c, "winterWarning"));
            }
            foreach (JsonElement scan in List(tyres, "scans"))
            {
                var tyre = ((int)Number(scan, "axle"), (int)Number(scan, "side"), (int)Number(scan, "position"));
                if (!Scans.ContainsKey(tyre))
                {
                    Scans[tyre] = new List<(double[], double, double)>();
                }
                Scans[tyre].Add((List(scan, "depths").Select(d => d.GetDouble()).ToArray(), Number(scan, "mean"), Number(scan, "sideSlip")));
            }
            foreach (JsonElement mask in List(tyres, "masks"))
            {
                Masks[(int)Number(mask, "axle")] = (int)Number(mask, "mask");
            }
        }

        /// <summary>
        /// The answers to one request. The pollers get their answer at the first poll, as a scan
        /// done before the poll; a scan request starts the tyre's (or axle's) next scan; the other
        /// requests (connect and acquire requests, cancel, disconnect, test done, changed depths,
        /// server reset) are only taken note of.
        /// </summary>
        public IEnumerable<byte[]> Answer(byte[] request)
        {
            int command = BitConverter.ToInt32(request, 0);
            lock (received)
            {
                received.Add((command, request));
            }
            switch (command)
            {
                case Settings:
                    return new[] { SettingsReply() };
                case AcquirePoll:
                    return new[] { Concat(Int(AcquirePoll), Bool(true), Text(string.Empty), Text(string.Join(",", Handhelds))) };
                case ConnectPoll:
                    return new[] { ConnectReply(request) };
                case ScanRequest:
                    Next(scanNumber, Tyre(request));
                    return new byte[0][];
                case ScanPoll:
                    return HandheldScan(BitConverter.ToInt32(request, 4), Tyre(request));
                case InGroundRequest:
                    // Command, test GUID, then the axle, the vehicle class and the double-axle flag.
                    Next(inGroundScanNumber, BitConverter.ToInt32(request, request.Length - 12));
                    return new byte[0][];
                case MaskPoll:
                    return new[] { MaskAnswer(BitConverter.ToInt32(request, request.Length - 4)) };
                case TyreRequest:
                    return new[] { InGroundTyre(BitConverter.ToInt32(request, 4), BitConverter.ToInt32(request, request.Length - 8), BitConverter.ToInt32(request, request.Length - 4)) };
                default:
                    return new byte[0][];
            }
        }

        /// <summary>
        /// Scanner type, units, class count, scan direction, show time, then per class its number,
        /// the winter flag as an int and the four limits.
        /// </summary>
        private byte[] SettingsReply()
        {
            var data = new List<byte[]>
            {
                Int(Settings), Int(ScannerType), Int(Units), Int(Classes.Count), Int(ScanDirection), Int(ShowScanDataTime)
            };
            foreach (var c in Classes)
            {
                data.Add(Int(c.Key));
                data.Add(Int(c.Value.WinterPossible ? 1 : 0));
                data.Add(Double(c.Value.SummerLegal));
                data.Add(Double(c.Value.SummerWarning));
                data.Add(Double(c.Value.WinterLegal));
                data.Add(Double(c.Value.WinterWarning));
            }
            return Concat(data.ToArray());
        }

        /// <summary>
        /// The connect request names the scanner (256 bytes after the test GUID and the vehicle
        /// class); its polls do not. The answer says whether that scanner is found, with the error
        /// text if not, and the scanner's battery level.
        /// </summary>
        private byte[] ConnectReply(byte[] request)
        {
            const int scannerAt = 4 + 38 + 4;
            if (request.Length >= scannerAt + TextLength)
            {
                requestedScanner = Encoding.ASCII.GetString(request, scannerAt, TextLength).TrimEnd('\0', ' ');
            }
            bool found = Handhelds.Contains(requestedScanner);
            return Concat(Int(ConnectPoll), Bool(found), Text(found ? string.Empty : "Scanner " + requestedScanner + " not found"), Int(Battery));
        }

        private static void Next<TKey>(Dictionary<TKey, int> numbers, TKey key)
        {
            numbers[key] = numbers.TryGetValue(key, out int number) ? number + 1 : 0;
        }

        /// <summary>The scan of the tyre with this number, the last one past the end; null without any.</summary>
        private (double[] Depths, double Mean, double SideSlip)? Scan((int, int, int) tyre, int number)
        {
            if (!Scans.TryGetValue(tyre, out var scans) || scans.Count == 0)
            {
                return null;
            }
            return scans[Math.Min(number, scans.Count - 1)];
        }

        /// <summary>Axle, side and position close every handheld scan request and poll.</summary>
        private static (int, int, int) Tyre(byte[] request)
        {
            int at = request.Length - 12;
            return (BitConverter.ToInt32(request, at), BitConverter.ToInt32(request, at + 4), BitConverter.ToInt32(request, at + 8));
        }

        /// <summary>
        /// After the command 20 bytes the app does not read, the eight groove fields, the mean
        /// depth and the side slip as doubles, the toe-in/out (cm), an int not read, the colour,
        /// the connected flag, the scanner's text and the side-slip image. A tyre the operator has
        /// not scanned is not answered, so the app keeps polling.
        /// </summary>
        private IEnumerable<byte[]> HandheldScan(int vehicleClass, (int Axle, int Side, int Position) tyre)
        {
            var found = Scan(tyre, scanNumber.TryGetValue(tyre, out int number) ? number : 0);
            if (found == null)
            {
                return new byte[0][];
            }
            var scan = found.Value;
            double[] grooves = Grooves(scan.Depths, 8);
            return new[]
            {
                Concat(Int(ScanPoll), new byte[20], Concat(grooves.Select(Double).ToArray()), Double(scan.Mean), Double(scan.SideSlip),
                    Int((int)Math.Round(scan.SideSlip)), Int(0), Int(Colour(vehicleClass, grooves)), Bool(true), Text(requestedScanner), Image())
            };
        }

        /// <summary>The mask of the axle, the success flag and a status text.</summary>
        private byte[] MaskAnswer(int axle)
        {
            bool known = Masks.TryGetValue(axle, out int mask);
            return Concat(Int(MaskReply), Int(mask), Bool(known), Text(known ? string.Empty : "No vehicle on the scanner"));
        }

        /// <summary>
        /// After the command an int not read, the side (0 left, 1 right), the position (1 outer,
        /// 2 inner), ten groove fields, the side slip and the colour as ints, and the scan image.
        /// </summary>
        private byte[] InGroundTyre(int vehicleClass, int axle, int mask)
        {
            int side = mask >= 64 ? 0 : 1;
            int position = mask == 128 || mask == 1 ? 1 : 2;
            var scan = Scan((axle, side, position), inGroundScanNumber.TryGetValue(axle, out int number) ? number : 0)
                ?? (new double[0], 0, 0);
            double[] grooves = Grooves(scan.Depths, 10);
            return Concat(Int(TyreReply), Int(axle), Int(side), Int(position), Concat(grooves.Select(Double).ToArray()),
                Int((int)Math.Round(scan.SideSlip)), Int(Colour(vehicleClass, grooves)), Image());
        }

        /// <summary>The groove fields: the depths measured, the rest marked unused.</summary>
        private static double[] Grooves(double[] depths, int fields)
        {
            return Enumerable.Range(0, fields).Select(i => i < depths.Length ? depths[i] : Unused).ToArray();
        }

        /// <summary>
        /// The station judges the shallowest groove by the summer limits of the vehicle's class:
        /// above the warning limit green (1), above the legal limit yellow (2), else red (3); no
        /// such class or no groove gives neutral (0).
        /// </summary>
        private int Colour(int vehicleClass, double[] fields)
        {
            var grooves = fields.Where(v => Math.Abs(v - Unused) > 0.05).ToList();
            if (grooves.Count == 0 || !Classes.TryGetValue(vehicleClass, out var limits))
            {
                return 0;
            }
            double min = grooves.Min();
            return min > limits.SummerWarning ? 1 : min > limits.SummerLegal ? 2 : 3;
        }

        /// <summary>A tiny stand-in picture: the scanners send one with each scan.</summary>
        private static byte[] Image()
        {
            return Encoding.ASCII.GetBytes("IMG");
        }

        private static byte[] Int(int value) => BitConverter.GetBytes(value);

        private static byte[] Double(double value) => BitConverter.GetBytes(value);

        private static byte[] Bool(bool value) => new[] { (byte)(value ? 1 : 0) };

        /// <summary>A text field: one byte a character, padded with spaces to 256 bytes.</summary>
        private static byte[] Text(string text)
        {
            return Encoding.ASCII.GetBytes(text.PadRight(TextLength).Substring(0, TextLength));
        }

        private static JsonElement Get(JsonElement e, string name)
        {
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement value) ? value : default;
        }

        private static string Text(JsonElement e, string name)
        {
            JsonElement value = Get(e, name);
            return value.ValueKind == JsonValueKind.String ? value.GetString() : string.Empty;
        }

        private static double Number(JsonElement e, string name)
        {
            JsonElement value = Get(e, name);
            return value.ValueKind == JsonValueKind.Number ? value.GetDouble() : 0;
        }

        private static IEnumerable<JsonElement> List(JsonElement e, string name)
        {
            JsonElement value = Get(e, name);
            return value.ValueKind == JsonValueKind.Array ? value.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}

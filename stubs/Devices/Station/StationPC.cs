// Stands in for the station PC ("FC", the lane PC) that the app talks to outside stand-alone mode:
// a UDP peer on 127.0.0.1 speaking the station frame of ConnectionUDPBase, and the fault-photo TCP
// link the app opens to the lane PC (CommunicationHost, port 65000). Every good frame from the app
// is confirmed with a Done frame that echoes its run number, a frame with a wrong CRC is answered
// with NotAcknowledge, and a frame whose run number is the one just handled is confirmed again but
// not handled twice. The requests CommunicationHost sends are answered from the data file; what
// the app sends (results, EOBD, fault logs, new vehicles, sub-products, photos) is recorded and
// printed. The licence request is always refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TelroZa.Devices.Station
{
    [Kind("station", "--data FILE [--port N] [--app-port N] [--photo-port N]  the station PC: UDP on 127.0.0.1:N "
        + "(the app's settings LaneIP 127.0.0.1, LanePort N); replies go to --app-port (the app's LaneLocalPort; "
        + "without it to the sender); the fault-photo TCP link on --photo-port (default 65000); answers from the "
        + "JSON data FILE, records what the app sends")]
    public sealed class StationPC : IStandIn
    {
        /// <summary>The station's own system number in the frames it sends (CommunicationHost.HostAddress).</summary>
        public const byte HostAddress = 1;

        private const byte Ack = 6, Done = 7, Nack = 15;

        private readonly StationData data;
        private readonly int port;
        private readonly int appPort;
        private readonly int photoPort = 65000;
        private readonly List<StationFrame> received = new List<StationFrame>();
        private readonly List<(string TestGuid, string FaultGuid, byte[] Image)> photos = new List<(string, string, byte[])>();
        private readonly List<(byte Request, byte Type, byte[] Data)> replies;
        private readonly StationFrameReader reader = new StationFrameReader();
        private readonly object sync = new object();
        private UdpClient udp;
        private TcpListener photoListener;
        private IPEndPoint app;
        private int runNum = 1;
        private int lastRun = -1;
        private byte[] lastSent;
        private byte[] lastGarbled;
        private readonly Dictionary<byte, byte[]> lastOfType = new Dictionary<byte, byte[]>();
        private volatile bool running;

        public StationPC(string[] args)
        {
            string file = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": file = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--app-port": appPort = int.Parse(args[i + 1]); break;
                    case "--photo-port": photoPort = int.Parse(args[i + 1]); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (file == null)
            {
                throw new ArgumentException("--data FILE is needed");
            }
            data = new StationData(file);
            replies = data.Replies().ToList();
            Tyres = new TyreScanner(file);
        }

        /// <summary>The tread scanners behind the station: they answer the tyre messages (240).</summary>
        public TyreScanner Tyres { get; set; }

        /// <summary>Every frame the app sent, acknowledgements included, each once.</summary>
        public IReadOnlyList<StationFrame> Received
        {
            get { lock (sync) return received.ToArray(); }
        }

        /// <summary>The data frames of one message type the app sent.</summary>
        public IReadOnlyList<StationFrame> Messages(byte type) => Received.Where(f => f.Type == type).ToArray();

        /// <summary>The fault photos received over the TCP link.</summary>
        public IReadOnlyList<(string TestGuid, string FaultGuid, byte[] Image)> Photos
        {
            get { lock (sync) return photos.ToArray(); }
        }

        /// <summary>The TCP port of the fault-photo link, once started.</summary>
        public int PhotoPort { get; private set; }

        /// <summary>How many of the app's next frames (its acknowledgements aside) are lost on the way.</summary>
        public int LoseNext { get; set; }

        /// <summary>How many of the app's next frames (its acknowledgements aside) arrive with one byte changed.</summary>
        public int GarbleNext { get; set; }

        /// <summary>The message type LoseNext and GarbleNext apply to; 0 for any.</summary>
        public byte FaultType { get; set; }

        /// <summary>How many of the next answers to the app (frames other than Done) go out with one byte changed.</summary>
        public int GarbleNextAnswer { get; set; }

        /// <summary>How many NotAcknowledge frames the app sent (a frame it could not read).</summary>
        public int NacksReceived { get; private set; }

        /// <summary>How many Acknowledge frames the app sent (a frame of the station's it read).</summary>
        public int AcksReceived { get; private set; }

        /// <summary>Waits until the app has sent a data frame of this type.</summary>
        public StationFrame WaitFor(byte type, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                StationFrame frame = Messages(type).LastOrDefault();
                if (frame != null)
                {
                    return frame;
                }
                Thread.Sleep(20);
            }
            return null;
        }

        public int Start()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            photoListener = new TcpListener(IPAddress.Loopback, photoPort);
            photoListener.Start();
            PhotoPort = ((IPEndPoint)photoListener.LocalEndpoint).Port;
            running = true;
            Task.Run(ReceiveLoop);
            Task.Run(PhotoLoop);
            Console.WriteLine($"station: fault-photo link on 127.0.0.1:{PhotoPort}");
            return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        /// <summary>
        /// Sends one frame to the app under the station's next run number (1..65535, then 1 again).
        /// </summary>
        public void Send(byte type, byte[] payload)
        {
            StationFrame frame;
            lock (sync)
            {
                frame = new StationFrame { System = HostAddress, Type = type, Run = runNum, Data = payload ?? new byte[0] };
                runNum = runNum == 65535 ? 1 : runNum + 1;
            }
            byte[] wire = frame.Encode();
            lastSent = wire;
            lastOfType[type] = wire;
            if (type != Done && GarbleNextAnswer > 0)
            {
                GarbleNextAnswer--;
                lastGarbled = wire;
                wire = Garbled(wire);
            }
            Transmit(wire);
        }

        /// <summary>
        /// Sends a frame again as it was, with the same run number: the one the app could not read
        /// when it answers NotAcknowledge, else the last one sent.
        /// </summary>
        public void SendAgain()
        {
            byte[] wire = lastGarbled ?? lastSent;
            lastGarbled = null;
            if (wire != null)
            {
                Transmit(wire);
            }
        }

        /// <summary>Sends the last frame of this message type again as it was, with the same run number.</summary>
        public void SendAgain(byte type)
        {
            if (lastOfType.TryGetValue(type, out byte[] wire))
            {
                Transmit(wire);
            }
        }

        private void Transmit(byte[] wire)
        {
            IPEndPoint target = app;
            if (target != null && running)
            {
                udp.Send(wire, wire.Length, target);
            }
        }

        /// <summary>
        /// The frame with one byte inside it changed, so that its CRC no longer fits; a byte that
        /// is not a DLE and does not become one, so the frame's ends stay where they were.
        /// </summary>
        private static byte[] Garbled(byte[] wire)
        {
            byte[] copy = (byte[])wire.Clone();
            for (int i = 2; i < copy.Length - 2; i++)
            {
                if (copy[i] != StationFrame.DLE && (copy[i] ^ 0x01) != StationFrame.DLE)
                {
                    copy[i] ^= 0x01;
                    break;
                }
            }
            return copy;
        }

        private async Task ReceiveLoop()
        {
            while (running)
            {
                UdpReceiveResult datagram;
                try
                {
                    datagram = await udp.ReceiveAsync();
                }
                catch (Exception)
                {
                    return;
                }
                app = appPort > 0 ? new IPEndPoint(IPAddress.Loopback, appPort) : datagram.RemoteEndPoint;
                byte[] bytes = datagram.Buffer;
                bool dataFrame = new StationFrameReader().Feed(bytes, bytes.Length).Any(f => f.Frame.Type != Ack && (FaultType == 0 || f.Frame.Type == FaultType));
                if (dataFrame && LoseNext > 0)
                {
                    LoseNext--;
                    Console.WriteLine("station: a frame was lost");
                    continue;
                }
                if (dataFrame && GarbleNext > 0)
                {
                    GarbleNext--;
                    bytes = Garbled(bytes);
                }
                foreach (var (frame, crcOk) in reader.Feed(bytes, bytes.Length))
                {
                    try
                    {
                        Handle(frame, crcOk);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("station: " + e.Message);
                    }
                }
            }
        }

        private void Handle(StationFrame frame, bool crcOk)
        {
            if (!crcOk)
            {
                Console.WriteLine("station: bad CRC, NotAcknowledge");
                Send(Nack, new byte[] { 0x0F });
                return;
            }
            if (frame.Type == Nack)
            {
                NacksReceived++;
                SendAgain();
                return;
            }
            bool repeated = frame.Run == lastRun;
            lastRun = frame.Run;
            if (frame.Type == Ack)
            {
                AcksReceived++;
            }
            if (frame.Type == Ack || frame.Type == Done || repeated)
            {
                if (repeated && frame.Type != Ack)
                {
                    Send(Done, new byte[] { (byte)(frame.Run >> 8), (byte)frame.Run });
                }
                return;
            }
            lock (sync)
            {
                received.Add(frame);
            }
            Console.WriteLine($"station: <- system {frame.System} type {frame.Type} run {frame.Run}, {frame.Data.Length} bytes: {Printable(frame.Data)}");
            Send(Done, new byte[] { (byte)(frame.Run >> 8), (byte)frame.Run });
            Answer(frame);
        }

        /// <summary>The station's answer to each request of CommunicationHost.</summary>
        private void Answer(StationFrame request)
        {
            string guid = Encoding.Latin1.GetString(request.Data, 0, Math.Min(request.Data.Length, StationData.GuidLength));
            switch (request.Type)
            {
                case 239: Send(239, new byte[] { 0 }); break;          // licence: refused, always
                case 93: Send(91, data.Users()); break;
                case 99: Send(97, data.Classes()); break;
                case 213: Send(211, data.Setup()); break;
                case 214: Send(218, data.Zones()); break;
                case 215: Send(219, data.Lanes()); break;
                case 178: Send(179, data.Targets()); break;
                case 216: Send(220, data.EquipmentTypes()); break;
                case 217: Send(212, data.Equipment()); break;
                case 43: Send(41, data.DbVersion()); break;
                case 23:                                                // the set-up database
                    Send(20, null);
                    foreach (byte[] record in data.DatabaseRecords())
                    {
                        Send(21, record);
                    }
                    Send(22, null);
                    break;
                case 33: Send(31, data.QueueReply(data.Queue.ToList())); break;
                case 103:                                               // test status, then the tachograph record
                    Send(101, data.TestStatus(guid));
                    byte[] tacho = data.Tachograph(guid);
                    if (tacho != null)
                    {
                        Send(146, tacho);
                    }
                    break;
                case 60: Send(60, data.SubProducts(guid)); break;
                case 61: Send(61, new byte[] { 1 }); break;             // the sub-products chosen: accepted
                case 148: Send(149, data.CreateVehicleStatus()); break;
                case 233: Send(231, data.InspectionWarning(guid)); break;
                case 240:
                    foreach (byte[] answer in Tyres.Answer(request.Data))
                    {
                        Send(240, answer);
                    }
                    break;
            }
            foreach (var reply in replies.Where(r => r.Request == request.Type))
            {
                Send(reply.Type, reply.Data);
            }
        }

        /// <summary>
        /// Reads the photo frames of the TCP link: the test and fault GUIDs (38 characters each),
        /// the image length (four bytes, low byte first) and the image.
        /// </summary>
        private async Task PhotoLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = await photoListener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => ReadPhotos(client));
            }
        }

        private void ReadPhotos(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                byte[] head = new byte[2 * StationData.GuidLength + 4];
                while (running && ReadAll(stream, head))
                {
                    byte[] image = new byte[BitConverter.ToInt32(head, 2 * StationData.GuidLength)];
                    if (!ReadAll(stream, image))
                    {
                        return;
                    }
                    string testGuid = Encoding.ASCII.GetString(head, 0, StationData.GuidLength).Trim();
                    string faultGuid = Encoding.ASCII.GetString(head, StationData.GuidLength, StationData.GuidLength).Trim();
                    lock (sync)
                    {
                        photos.Add((testGuid, faultGuid, image));
                    }
                    Console.WriteLine($"station: photo of fault {faultGuid} of test {testGuid}, {image.Length} bytes");
                }
            }
        }

        private static bool ReadAll(NetworkStream stream, byte[] buffer)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int read;
                try
                {
                    read = stream.Read(buffer, done, buffer.Length - done);
                }
                catch (Exception)
                {
                    return false;
                }
                if (read <= 0)
                {
                    return false;
                }
                done += read;
            }
            return true;
        }

        private static string Printable(byte[] bytes)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in bytes.Take(120))
            {
                text.Append(b >= 32 && b < 127 ? (char)b : '.');
            }
            return text.ToString();
        }

        public void Dispose()
        {
            running = false;
            udp?.Dispose();
            photoListener?.Stop();
        }
    }
}

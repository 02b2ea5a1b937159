// Stands in for the Synsdata OBFCM upload server (OBFCMViewModel.PostOBFCM, the address in the
// settings SynsdataEndpoint / SynsdataTestEndpoint). It takes HTTP on 127.0.0.1 and checks each
// request as the upload is meant: method POST, header X-SYNSDATA-AUTH equal to the token given on
// the command line, Content-Type application/json, and a JSON body with the fields of
// OBFCM_Synsdata (the readout time as "yyyy-MM-ddTHH:mm:ssZ", the totals as numbers, the serial
// and VIN as text). A good upload is answered "OK", which is what the app counts as received;
// anything else gets an error status and the reason as its body.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace TelroZa.Devices.Synsdata
{
    [Kind("synsdata", "[--port N] --token TEXT  the Synsdata OBFCM upload server; answers OK to a POST of the "
        + "OBFCM JSON carrying X-SYNSDATA-AUTH: TEXT")]
    public sealed class SynsdataServer : TcpStandIn
    {
        private static readonly string[] NumberFields =
        {
            "totalFuelConsumed", "totalDistanceTravelled", "totalFuelConsumedChargeDepleting",
            "totalFuelConsumedChargeIncreasing", "totalDistanceTravelledChargeDepletingWithEngineOn",
            "totalDistanceTravelledChargeDepletingWithEngineOff", "totalDistanceTravelledChargeIncreasing",
            "totalGridEnergyConsumed"
        };

        private static readonly string[] TextFields = { "deviceSerialNumber", "VehicleIdentificationNumber" };

        private readonly List<Upload> received = new List<Upload>();
        private readonly string token;

        /// <summary>One request as it came, with the answer given.</summary>
        public sealed class Upload
        {
            public string Method { get; set; }
            public string Path { get; set; }
            public string Auth { get; set; }
            public string Body { get; set; }
            public string Answer { get; set; }
        }

        public SynsdataServer(string[] args) : base(linksAtOnce: true)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": Port = int.Parse(args[i + 1]); break;
                    case "--token": token = args[i + 1]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentException("--token is needed");
            }
        }

        /// <summary>The requests received so far.</summary>
        public IReadOnlyList<Upload> Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        /// <summary>One request a connection: read it, check it, answer and close.</summary>
        protected override void Serve(NetworkStream stream)
        {
            try
            {
                var upload = new Upload();
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string[] requestLine = ReadLine(stream).Split(' ');
                upload.Method = requestLine[0];
                upload.Path = requestLine.Length > 1 ? requestLine[1] : "";
                string line;
                while ((line = ReadLine(stream)).Length > 0)
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }
                headers.TryGetValue("X-SYNSDATA-AUTH", out string auth);
                upload.Auth = auth;
                headers.TryGetValue("Content-Length", out string length);
                byte[] body = new byte[length == null ? 0 : int.Parse(length)];
                for (int read = 0; read < body.Length;)
                {
                    int count = stream.Read(body, read, body.Length - read);
                    if (count == 0)
                    {
                        break;
                    }
                    read += count;
                }
                upload.Body = Encoding.UTF8.GetString(body);
                headers.TryGetValue("Content-Type", out string contentType);

                int status = 200;
                string answer = "OK";
                if (upload.Method != "POST")
                {
                    (status, answer) = (405, "method must be POST");
                }
                else if (auth != token)
                {
                    (status, answer) = (401, "X-SYNSDATA-AUTH does not match");
                }
                else if (contentType == null || !contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                {
                    (status, answer) = (415, "Content-Type must be application/json");
                }
                else
                {
                    string fault = CheckBody(upload.Body);
                    if (fault != null)
                    {
                        (status, answer) = (400, fault);
                    }
                }
                upload.Answer = answer;
                lock (received)
                {
                    received.Add(upload);
                }
                Console.WriteLine($"synsdata received: {upload.Method} {upload.Path} {upload.Body} -> {status} {answer}");

                byte[] content = Encoding.UTF8.GetBytes(answer);
                string head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: text/plain; charset=utf-8\r\n"
                    + $"Content-Length: {content.Length}\r\nConnection: close\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head));
                stream.Write(content);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException || e is FormatException)
            {
                // A broken request gets no answer.
            }
        }

        /// <summary>The reason the body is not an OBFCM upload, or null.</summary>
        private static string CheckBody(string body)
        {
            JsonElement root;
            try
            {
                root = JsonDocument.Parse(body).RootElement;
            }
            catch (JsonException)
            {
                return "body is not JSON";
            }
            if (root.ValueKind != JsonValueKind.Object)
            {
                return "body is not a JSON object";
            }
            if (!root.TryGetProperty("obdReadoutTimestamp", out JsonElement time) || time.ValueKind != JsonValueKind.String
                || !DateTime.TryParseExact(time.GetString(), "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                return "obdReadoutTimestamp must be yyyy-MM-ddTHH:mm:ssZ";
            }
            string missing = NumberFields.FirstOrDefault(f => !root.TryGetProperty(f, out JsonElement v) || v.ValueKind != JsonValueKind.Number)
                ?? TextFields.FirstOrDefault(f => !root.TryGetProperty(f, out JsonElement v) || v.ValueKind != JsonValueKind.String);
            return missing == null ? null : missing + " is missing or of the wrong type";
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }
}

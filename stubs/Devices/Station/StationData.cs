// Stands in for the station PC's data: the answers to the app's requests, built from the data
// file given on the command line (station-data.json in this folder is an example), in the layouts
// the app's readers take them in: the tables through FieldValueExtractor (Operator,
// VehicleClass, Zone, Lane, Target, EquipmentType, Equipment), the set-up database rows through
// IDataService.GetData, the queue through TQueue.ReceiveQueue, the test status through
// CommunicationHost.ReceiveTestStatus, the sub-products through ReceiveStatus, the tachograph
// record through ReceiveTachograph and the create-vehicle status through CreateNewVehicleStatus.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace TelroZa.Devices.Station
{
    /// <summary>Writes the fields of a reply the way the app reads them.</summary>
    public sealed class Payload
    {
        private readonly List<byte> bytes = new List<byte>();

        public byte[] ToArray() => bytes.ToArray();

        public Payload U8(int value) { bytes.Add((byte)value); return this; }

        /// <summary>Two bytes, high byte first (FieldValueExtractor.ExtractInt(2)).</summary>
        public Payload U16(int value) { bytes.Add((byte)(value >> 8)); bytes.Add((byte)value); return this; }

        /// <summary>Four bytes, low byte first (BitConverter).</summary>
        public Payload I32(int value) { bytes.AddRange(BitConverter.GetBytes(value)); return this; }

        public Payload F64(double value) { bytes.AddRange(BitConverter.GetBytes(value)); return this; }

        /// <summary>One byte a character, as the app turns bytes into characters.</summary>
        public Payload Text(string value) { foreach (char c in value ?? "") bytes.Add((byte)c); return this; }

        /// <summary>A text after its one-byte length (ExtractString(false)).</summary>
        public Payload Str1(string value) { value = value ?? ""; return U8(value.Length).Text(value); }

        /// <summary>A text after its two-byte length.</summary>
        public Payload Str2(string value) { value = value ?? ""; return U16(value.Length).Text(value); }

        /// <summary>A text padded with spaces (or cut) to a fixed length.</summary>
        public Payload Fixed(string value, int length) => Text((value ?? "").PadRight(length).Substring(0, length));

        public Payload Bytes(byte[] value) { bytes.AddRange(value); return this; }
    }

    /// <summary>The station's data file.</summary>
    public sealed class StationData
    {
        public const int GuidLength = 38;

        /// <summary>The status names of the data file and the test status byte each sets.</summary>
        private static readonly Dictionary<string, int> StatusOffsets = new Dictionary<string, int>
        {
            ["brake"] = 44, ["headlight"] = 45, ["smoke"] = 46, ["gas"] = 47, ["noise"] = 48,
            ["visual"] = 49, ["visual2"] = 50, ["visual3"] = 51
        };

        private static readonly string[] LaterStatusNames =
        {
            "tyreLoadIndex", "speed", "tyrePressure", "treadWear", "weight", "suspension", "obd", "sideslip"
        };

        private static readonly string[] StatusValues = { "none", "possible", "required", "running", "done" };

        private readonly JsonElement root;

        public StationData(string path)
        {
            root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
        }

        /// <summary>The station program's version, packed one byte a part as the app compares it.</summary>
        public uint Version
        {
            get
            {
                string[] parts = Text(Get(root, "setup"), "version", "0.0.0.0").Split('.');
                uint packed = 0;
                for (int i = 0; i < 4; i++)
                {
                    packed = (packed << 8) | (i < parts.Length ? uint.Parse(parts[i]) & 0xFF : 0);
                }
                return packed;
            }
        }

        /// <summary>
        /// The basic set-up: the version, then the station's name, address, city and VAT number.
        /// </summary>
        public byte[] Setup()
        {
            JsonElement setup = Get(root, "setup");
            return new Payload().I32((int)Version).Str1(Text(setup, "name")).Str1(Text(setup, "address"))
                .Str1(Text(setup, "city")).Str1(Text(setup, "vat")).ToArray();
        }

        public byte[] Users()
        {
            List<JsonElement> users = List("users");
            Payload p = new Payload().U16(users.Count);
            foreach (JsonElement u in users)
            {
                p.Str1(Text(u, "guid")).Str1(Text(u, "no")).Str1(Text(u, "initials")).Str1(Text(u, "password"));
            }
            return p.ToArray();
        }

        public byte[] Classes()
        {
            List<JsonElement> classes = List("classes");
            Payload p = new Payload().U8(classes.Count);
            foreach (JsonElement c in classes)
            {
                p.U16(Int(c, "id")).Str1(Text(c, "name"));
            }
            return p.ToArray();
        }

        public byte[] Zones() => Table("zones", (p, z) => p.Str1(Text(z, "ip")).Str1(Text(z, "name")));

        public byte[] Lanes() => Table("lanes", (p, l) => p.Str1(Text(l, "guid")).Str1(Text(l, "code")).Str1(Text(l, "name")).U16(Int(l, "order")));

        public byte[] Targets() => Table("targets", (p, t) => p.U16(Int(t, "no")).F64(Number(t, "speed")).F64(Number(t, "distance")));

        public byte[] EquipmentTypes() => Table("equipmentTypes", (p, t) => p.Str1(Text(t, "guid")).Str1(Text(t, "bluetoothId")));

        public byte[] Equipment() => Table("equipment", (p, e) => p.Str1(Text(e, "guid")).Str1(Text(e, "typeGuid")).U16(Int(e, "no")).Str1(Text(e, "serial")));

        /// <summary>The GUID of the database's last change (BM_SYSTEM.GUIDCHANGE).</summary>
        public byte[] DbVersion() => new Payload().Fixed(Text(root, "dbVersion"), GuidLength).ToArray();

        /// <summary>
        /// One record of the set-up database a frame: the table name, then each column's name, the
        /// value's length (two bytes), its type and the value: 'I' a whole number (four bytes, high
        /// byte first), 'D' a number with a fraction (eight bytes), 'V' a text. A null value is left
        /// out; a list of numbers is a text holding its count and the numbers (two bytes each, high
        /// byte first), escaped as the station does: 00 as FF, FF as FE 01, FE as FE 02.
        /// </summary>
        public IEnumerable<byte[]> DatabaseRecords()
        {
            JsonElement database = Get(root, "database");
            if (database.ValueKind != JsonValueKind.Object)
            {
                yield break;
            }
            foreach (JsonProperty table in database.EnumerateObject())
            {
                foreach (JsonElement row in table.Value.EnumerateArray())
                {
                    Payload p = new Payload().Str1(table.Name);
                    foreach (JsonProperty column in row.EnumerateObject())
                    {
                        JsonElement value = column.Value;
                        if (value.ValueKind == JsonValueKind.Null)
                        {
                            continue;
                        }
                        p.Str1(column.Name);
                        if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int whole))
                        {
                            p.U16(4).U8('I').U8(whole >> 24).U8(whole >> 16).U8(whole >> 8).U8(whole);
                        }
                        else if (value.ValueKind == JsonValueKind.Number)
                        {
                            p.U16(8).U8('D').F64(value.GetDouble());
                        }
                        else
                        {
                            string text = value.ValueKind == JsonValueKind.String ? value.GetString()
                                : value.ValueKind == JsonValueKind.Array ? IdList(value.EnumerateArray().Select(v => v.GetInt32()).ToList())
                                : value.GetRawText();
                            p.U16(text.Length).U8('V').Text(text);
                        }
                    }
                    yield return p.ToArray();
                }
            }
        }

        private static string IdList(List<int> ids)
        {
            List<int> raw = new List<int> { ids.Count >> 8, ids.Count & 0xFF };
            foreach (int id in ids)
            {
                raw.Add((id >> 8) & 0xFF);
                raw.Add(id & 0xFF);
            }
            string text = "";
            foreach (int b in raw)
            {
                text += b == 0x00 ? "\u00FF" : b == 0xFF ? "\u00FE\u0001" : b == 0xFE ? "\u00FE\u0002" : ((char)b).ToString();
            }
            return text;
        }

        public IEnumerable<JsonElement> Queue => List("queue");

        /// <summary>
        /// The queue: the last index (4 bytes), the vehicle count (2), then per vehicle its field
        /// lists (vehicle, owner and test field ids, no extra fields), its GUID, class and test
        /// template, and the field values in list order, each as the set-up database's
        /// PREDEFINED*FIELDS row gives its type: 'I' four bytes after their length, 'D' and 'F' a
        /// number after its length, anything else a text after its length.
        /// </summary>
        public byte[] QueueReply(IList<JsonElement> vehicles)
        {
            Payload p = new Payload().I32(0).U16(vehicles.Count);
            foreach (JsonElement v in vehicles)
            {
                var groups = new[] { ("vehicle", "PREDEFINEDVEHICLEFIELDS"), ("customer", "PREDEFINEDCUSTOMERFIELDS"), ("test", "PREDEFINEDTESTFIELDS") };
                List<(string Type, JsonElement Value)> values = new List<(string, JsonElement)>();
                p.U16(0);
                foreach (var (name, table) in groups)
                {
                    List<JsonProperty> fields = Get(v, name).ValueKind == JsonValueKind.Object ? Get(v, name).EnumerateObject().ToList() : new List<JsonProperty>();
                    p.U16(fields.Count);
                    foreach (JsonProperty f in fields)
                    {
                        p.U16(int.Parse(f.Name));
                        values.Add((DataType(table, int.Parse(f.Name)), f.Value));
                    }
                }
                p.U16(0);
                p.Fixed(Text(v, "guid"), GuidLength).U8(Int(v, "class")).Fixed(Text(v, "template"), GuidLength);
                foreach (var (type, value) in values)
                {
                    string text = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
                    switch (type)
                    {
                        case "I": p.U16(4).I32(int.Parse(text, CultureInfo.InvariantCulture)); break;
                        case "D": p.U16(8).F64(DelphiDays(text)); break;
                        case "F": p.U16(8).F64(double.Parse(text, CultureInfo.InvariantCulture)); break;
                        default: p.Str2(text); break;
                    }
                }
            }
            return p.ToArray();
        }

        /// <summary>The vehicle of the queue with this GUID, if any.</summary>
        public JsonElement? Vehicle(string guid)
        {
            foreach (JsonElement v in Queue)
            {
                if (Text(v, "guid") == guid)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// The test status of a vehicle: its GUID, then status bytes where a test with status s (1
        /// possible .. 4 done) has a 1 in the s-th of its slots; from version 4 the later slots are
        /// nine bytes wide and their last byte carries tint (bit 0) and tacho (bit 1).
        /// </summary>
        public byte[] TestStatus(string guid)
        {
            bool tintAndTacho = Version >= 0x04000000;
            int stride = tintAndTacho ? 9 : 8;
            byte[] reply = new byte[104 + 4 * stride - 6];
            byte[] head = new Payload().Fixed(guid, GuidLength).ToArray();
            Array.Copy(head, reply, head.Length);
            JsonElement status = Vehicle(guid) is JsonElement v ? Get(v, "status") : default;
            if (status.ValueKind != JsonValueKind.Object)
            {
                return reply;
            }
            foreach (JsonProperty test in status.EnumerateObject())
            {
                int value = Array.IndexOf(StatusValues, test.Value.GetString());
                if (value <= 0)
                {
                    continue;
                }
                int slot = value - 1;
                if (StatusOffsets.TryGetValue(test.Name, out int offset))
                {
                    reply[offset + slot * 8 - 6] = 1;
                }
                else if (test.Name.StartsWith("visual") && int.TryParse(test.Name.Substring(6), out int vi) && vi >= 4 && vi <= 10)
                {
                    reply[76 + (vi - 4) + slot * 7 - 6] = 1;
                }
                else if (Array.IndexOf(LaterStatusNames, test.Name) is int later && later >= 0 && (later < 7 || tintAndTacho))
                {
                    reply[104 + later + slot * stride - 6] = 1;
                }
                else if (tintAndTacho && (test.Name == "tint" || test.Name == "tacho"))
                {
                    reply[112 + slot * stride - 6] |= (byte)(test.Name == "tint" ? 1 : 2);
                }
            }
            return reply;
        }

        /// <summary>
        /// The sub-products of a vehicle: the count (4 bytes), then each one's GUID, status byte
        /// and four bytes the app skips.
        /// </summary>
        public byte[] SubProducts(string guid)
        {
            List<JsonElement> items = Vehicle(guid) is JsonElement v && Get(v, "subProducts").ValueKind == JsonValueKind.Array
                ? Get(v, "subProducts").EnumerateArray().ToList() : new List<JsonElement>();
            Payload p = new Payload().I32(items.Count);
            foreach (JsonElement s in items)
            {
                p.Fixed(Text(s, "guid"), GuidLength).U8(Int(s, "status")).I32(0);
            }
            return p.ToArray();
        }

        /// <summary>
        /// The vehicle's tachograph record, laid out as the app's own tachograph result: the test,
        /// operator and unit GUIDs, three times, a zero byte, the completed flag and the next
        /// approval date; null when the data file has none.
        /// </summary>
        public byte[] Tachograph(string guid)
        {
            if (!(Vehicle(guid) is JsonElement v) || Get(v, "tacho").ValueKind != JsonValueKind.Object)
            {
                return null;
            }
            JsonElement tacho = Get(v, "tacho");
            Payload p = new Payload().Fixed(guid, GuidLength).Fixed("", 2 * GuidLength);
            p.F64(0).F64(0).F64(0).U8(0).U8(Get(tacho, "completed").ValueKind == JsonValueKind.True ? 1 : 0);
            p.F64(DelphiDays(Text(tacho, "nextApproval")));
            return p.ToArray();
        }

        /// <summary>
        /// The inspection warning of a vehicle: whether it may be finalized, the warning text and
        /// the severity (2 pass, 3 conditional pass, 4 fail, 5 dangerous, 6 refusal).
        /// </summary>
        public byte[] InspectionWarning(string guid)
        {
            JsonElement warning = Vehicle(guid) is JsonElement v ? Get(v, "warning") : default;
            return new Payload().U8(Get(warning, "allowFinalize").ValueKind == JsonValueKind.False ? 0 : 1)
                .Text(Text(warning, "text")).U8(Int(warning, "severity")).ToArray();
        }

        /// <summary>
        /// The answer to a create-vehicle request: the code, the message, the vehicle type name and
        /// the option texts, each number four bytes and each text after its four-byte length.
        /// </summary>
        public byte[] CreateVehicleStatus()
        {
            JsonElement reply = Get(root, "createVehicle");
            List<string> options = Get(reply, "options").ValueKind == JsonValueKind.Array
                ? Get(reply, "options").EnumerateArray().Select(o => o.GetString()).ToList() : new List<string>();
            Payload p = new Payload().I32(Int(reply, "code"));
            foreach (string text in new[] { Text(reply, "message"), Text(reply, "vehicleType") })
            {
                p.I32(text.Length).Text(text);
            }
            p.I32(options.Count);
            foreach (string option in options)
            {
                p.I32(option.Length).Text(option);
            }
            return p.I32(0).ToArray();
        }

        /// <summary>
        /// Fixed answers the data file adds (e.g. for the tyre scanner's 240 messages): each with the
        /// request type it answers, the reply type and the reply data in hex.
        /// </summary>
        public IEnumerable<(byte Request, byte Type, byte[] Data)> Replies()
        {
            foreach (JsonElement r in List("replies"))
            {
                yield return ((byte)Int(r, "request"), (byte)Int(r, "type"), Convert.FromHexString(Text(r, "data")));
            }
        }

        private string DataType(string table, int id)
        {
            JsonElement database = Get(root, "database");
            JsonElement rows = Get(database, table);
            if (rows.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement row in rows.EnumerateArray())
                {
                    if (Int(row, "PREDEFINEDFIELDID") == id)
                    {
                        return Text(row, "DATATYPE", "V");
                    }
                }
            }
            return "V";
        }

        /// <summary>Days since 30 December 1899, as the app's Delphi times.</summary>
        private static double DelphiDays(string date)
        {
            DateTime value = string.IsNullOrEmpty(date) ? new DateTime(1899, 12, 30) : DateTime.Parse(date, CultureInfo.InvariantCulture);
            return (value - new DateTime(1899, 12, 30)).TotalDays;
        }

        private byte[] Table(string name, Action<Payload, JsonElement> record)
        {
            List<JsonElement> rows = List(name);
            Payload p = new Payload().I32(rows.Count);
            foreach (JsonElement row in rows)
            {
                record(p, row);
            }
            return p.ToArray();
        }

        private List<JsonElement> List(string name)
        {
            JsonElement list = Get(root, name);
            return list.ValueKind == JsonValueKind.Array ? list.EnumerateArray().ToList() : new List<JsonElement>();
        }

        private static JsonElement Get(JsonElement e, string name)
        {
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out JsonElement value) ? value : default;
        }

        private static string Text(JsonElement e, string name, string fallback = "")
        {
            JsonElement value = Get(e, name);
            return value.ValueKind == JsonValueKind.String ? value.GetString()
                : value.ValueKind == JsonValueKind.Undefined || value.ValueKind == JsonValueKind.Null ? fallback : value.GetRawText();
        }

        private static int Int(JsonElement e, string name)
        {
            JsonElement value = Get(e, name);
            return value.ValueKind == JsonValueKind.Number ? value.GetInt32()
                : value.ValueKind == JsonValueKind.String ? int.Parse(value.GetString()) : 0;
        }

        private static double Number(JsonElement e, string name)
        {
            JsonElement value = Get(e, name);
            return value.ValueKind == JsonValueKind.Number ? value.GetDouble() : 0;
        }
    }
}

/*
 * Maps pairs of command code and argument to command types, so that raw frames can be given a
 * name. GetCommandName(byte[]) derives the pair from a frame, using the frame's direction and
 * family to decide where the command and PID sit. The int overload then folds protocol and
 * vehicle-type arguments into a text suffix and looks the pair up.
 */
using System;
using System.Collections;

namespace TelroZa.Core.Communication.OBD
{
    /// <summary>
    /// Keys are ValueTuple&lt;int, int&gt; values, which compare by value, so a freshly built tuple
    /// finds the stored entry.
    /// </summary>
    public class OBDCommandTable : Hashtable
    {
        public string GetCommandName(byte[] data, bool isDirectionOut)
        {
            int cmd = 0;
            int arg = 0;
            // A frame starting with 'A' is named from its first byte alone.
            if (data[0] == 'A')
            {
                cmd = 'A';
            }
            else if ((data[0] == 'R' || data[0] == 'Z') && data.Length >= 5 && !isDirectionOut && data[1] >= 0x40 && data[1] <= 0x49)
            {
                // Incoming service responses carry the service plus 0x40, so 0x49 becomes 9. For
                // services 1, 2, 5 and 9 the PID sits at index 3 in R frames and index 4 in Z
                // frames. Example: an incoming R frame with 0x49 at index 1 and 2 at index 3
                // yields (9, 2), QueryVIN.
                cmd = data[1] - 0x40;
                if (cmd == 1 || cmd == 2 || cmd == 5 || cmd == 9)
                {
                    if (data[0] == 'R')
                        arg = data[3];
                    else if (data[0] == 'Z')
                        arg = data[4];
                }
            }
            else
            {
                // Other frames use the second byte as the command. A 4-byte frame that is family F
                // or outgoing also supplies its third byte as the argument, so outgoing {family,
                // 9, 2, checksum} gives (9, 2).
                cmd = data[1];
                if (data.Length == 4 && (data[0] == 'F' | isDirectionOut))
                {
                    arg = data[2];
                }
            }
            var name = GetCommandName(cmd, arg);
            // A 6-byte incoming frame with 0x7F at index 3 and 0x78 at index 5 gets " WAIT"
            // appended to its name.
            if (!isDirectionOut && data.Length == 6 && data[3] == 0x7f && data[5] == 0x78)
                return name + " WAIT";
            else
                return name;
        }

        public string GetCommandName(int cmd, int arg)
        {
            string appendedText = "";
            // A defined protocol or vehicle-type argument is moved into the suffix and the lookup
            // then uses argument 0, so ('I', protocol) matches the single ('I', 0) entry.
            if (cmd == 'I' && Enum.IsDefined(typeof(OBDProtocol), arg))
            {
                appendedText =" " + ((OBDProtocol)arg).ToString();
                arg = 0;
            }
            else if (cmd == 'W' && Enum.IsDefined(typeof(TypeOfVehicle), arg))
            {
                appendedText = " " + ((TypeOfVehicle)arg).ToString();
                arg = 0;
            }
            var key = new ValueTuple<int, int>(cmd, arg);
            // Pairs not in the table, such as ('H', 5), give "unknown".
            if (this.ContainsKey(key))
                return this[key] + appendedText;
            else
                return "unknown";
        }

        public OBDCommandTable()
        {
            // Hashtable.Add throws on a repeated key, so each pair may appear only once, though
            // several pairs may share a type, as (3, 0) and (3, 1) do.
            this.Add(new ValueTuple<int, int>('A', 0), OBDCommandType.NACK);
            this.Add(new ValueTuple<int, int>('D', 0), OBDCommandType.DeviceInfo);
            this.Add(new ValueTuple<int, int>('W', 0), OBDCommandType.VehicleType);
            // 'H' with argument 128 names the scan itself, while 'H' with argument 0 names its
            // status query.
            this.Add(new ValueTuple<int, int>('H', 128), OBDCommandType.ProtocolScan);

            this.Add(new ValueTuple<int, int>('H', 0),
                OBDCommandType.ProtocolScanStatus);

            this.Add(new ValueTuple<int, int>('S', 0), OBDCommandType.StopCommunication);

            this.Add(new ValueTuple<int, int>('I', 0), OBDCommandType.InitCommunication);
            this.Add(new ValueTuple<int, int>(1, 1), OBDCommandType.QueryMIL);

            this.Add(new ValueTuple<int, int>(3, 0), OBDCommandType.QueryDTC);
            this.Add(new ValueTuple<int, int>(3, 1), OBDCommandType.QueryDTC);

            this.Add(new ValueTuple<int, int>(9, 2), OBDCommandType.QueryVIN);
            this.Add(new ValueTuple<int, int>(9, 23), OBDCommandType.QueryTotal);
            this.Add(new ValueTuple<int, int>(9, 26), OBDCommandType.QueryTotalDistance);
            this.Add(new ValueTuple<int, int>(9, 27), OBDCommandType.QueryTotalFuel);
            this.Add(new ValueTuple<int, int>(9, 28), OBDCommandType.QueryGridEnergy);
        }

    }

    /// <summary>
    /// Value, display label and optional note for one selectable argument.
    /// </summary>
    public class ValueName
    {
        public int Val { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public ValueName() { }
        public ValueName(int val, string name, string note = "")
        {
            Val = val;
            Name = name;
            Note = note;
        }
    }
}

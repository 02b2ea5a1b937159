/*
 * Models one command sent to the OBD device: a family code, a command code and argument bytes,
 * plus a list of labelled argument choices for display and selection. The constructors fill that
 * display list in one of two ways. Most give it a single hex-labelled entry for the first
 * argument, while vehicle-type and protocol arguments get a fixed set of named choices, and each
 * constructor then picks the selected entry. Message_Package turns the command into a frame of
 * family byte, command byte, argument bytes and a one-byte additive checksum. With exactly one
 * argument it sends the selected entry's value rather than the stored byte, so a selection made
 * through Pid or SelectedArgument changes the outgoing frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TelroZa.Core.Communication.OBD
{
    public class OBDCommand
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public OBDCommandFamily FamilyCode { get; set; }

        public byte CommandCode { get; set; }

        /// <summary>
        /// True only for families R and Z with command codes 1, 2, 5 or 9; Pid reads and writes the
        /// selection only in that case.
        /// </summary>
        private bool UsesPID => (this.FamilyCode == OBDCommandFamily.R ||
                                   this.FamilyCode == OBDCommandFamily.Z) &&
                                  (this.CommandCode == 1 ||
                                   this.CommandCode == 2 ||
                                   this.CommandCode == 5 ||
                                   this.CommandCode == 9);

        /// <summary>
        /// Reads and writes the PID through SelectedArgument. The getter returns -1 when the
        /// command takes no PID or nothing is selected. The setter only switches to an existing
        /// ArgumentDisplay entry with that value and otherwise leaves the selection unchanged.
        /// </summary>
        public int Pid
        {
            get
            {
                if (this.UsesPID && this.SelectedArgument != null)
                {
                    return this.SelectedArgument.Val;
                }
                return -1;
            }
            set
            {
                if (this.UsesPID && this.Arguments != null)
                {
                    ValueName def = this.ArgumentDisplay.FirstOrDefault(e => e.Val == value);
                    if (def != null)
                    {
                        this.SelectedArgument = def;
                    } 
                }
            }
        }

        public string CommandCodeDisplay
        {
            get
            {
                // Codes below '0' (48) are shown in hex and all others as their character, so
                // command 12 shows "C" and command 73 shows "I".
                if (CommandCode < '0')
                    return CommandCode.ToString("X");
                else
                    return ((char)CommandCode).ToString();
            }
        }

        /// <summary>
        /// Raw argument bytes; when there is exactly one, Message_Package sends
        /// SelectedArgument.Val in its place.
        /// </summary>
        public IList<byte> Arguments;
        public Type ArgumentType;
        public ValueName SelectedArgument { get; set; }

        /// <summary>
        /// 指定Command对应的参数，类型可能为不同的Enum
        /// </summary>
        public ObservableCollection<ValueName> ArgumentDisplay { get; set; }
        /// <summary>
        /// More than one entry means there is a choice to offer. This property and SingleArgument
        /// read ArgumentDisplay, which only the argument-taking constructors create.
        /// </summary>
        public bool ArgumentsVisible => ArgumentDisplay.Count > 1;
        /// <summary>
        /// Label of the first entry, or "n/a" when the list is empty.
        /// </summary>
        public string SingleArgument => ArgumentDisplay.Count > 0 ? ArgumentDisplay[0].Name : "n/a";
        /// <summary>
        /// The frame is the argument count plus 3 bytes long. Example with one argument: family
        /// byte 200, command 100 and selected value 10 sum to 310, so the checksum byte is 310 %
        /// 256 = 54 and the frame is {200, 100, 10, 54}.
        /// </summary>
        public byte[] Message_Package(bool useFamilyZCommand)
        {
            var familyCode = this.FamilyCode;
            var argumentCount = 2 + this.Arguments.Count;
            byte[] buffer = new byte[argumentCount + 1];
            // When Z framing is requested, family R is sent as Z; all other families are sent
            // unchanged.
            if (familyCode == OBDCommandFamily.R && useFamilyZCommand)
                familyCode = OBDCommandFamily.Z;
            buffer[0] = (byte)familyCode;
            buffer[1] = this.CommandCode;
            if (Arguments.Count > 0)
            {
                // Ensures SelectedArgument is set before the single-argument branch below reads
                // it.
                SetDefaultSelectedArgument();
            }
            if (this.Arguments.Count == 1)
            {
                // Only the low byte of the selected value goes into the frame.
                buffer[2] = (byte)SelectedArgument.Val;
            }
            else
            {
                for (int i = 0; i < this.Arguments.Count; i++)
                {
                    buffer[2 + i] = this.Arguments[i];
                } 
            }
            // Sums the family, command and argument bytes and stores that sum modulo 256 in the
            // last byte.
            int checksum = 0;
            for (int i = 0; i < argumentCount; i++)
            {
                checksum += buffer[i];
            }
            buffer[argumentCount] = (byte) (checksum % 256);
            return buffer;
        }
        public OBDCommand() { }
        public OBDCommand(string name, OBDCommandFamily family, byte command, params byte[] arguments)
        {
            this.Name = name;
            this.FamilyCode = family;
            this.CommandCode = command;
            // Keeps the params array itself; a call that passes no arguments gives an empty array
            // rather than null.
            this.Arguments = arguments;
            ArgumentDisplay = new ObservableCollection<ValueName>();
            if (arguments != null && arguments.Count() > 0)
            {
                // Labelled in unpadded hex, so argument 0x0C gets the name "0xC".
                ArgumentDisplay.Add(new ValueName((int)arguments[0], "0x" + arguments[0].ToString("X"), ""));
                SelectedArgument = ArgumentDisplay[0]; 
            }
            
        }

        /// <summary>
        /// Fills in a selection only when none exists: it appends a hex entry for the first
        /// argument and then selects the first display entry.
        /// </summary>
        private void SetDefaultSelectedArgument()
        {
            if (SelectedArgument == null)
            {
                if (Arguments != null && Arguments.Count() > 0)
                {
                    ArgumentDisplay.Add(new ValueName((int)Arguments[0], "0x" + Arguments[0].ToString("X"), ""));
                    SelectedArgument = ArgumentDisplay[0];
                }
            }
        }

        /// <summary>
        /// Casts the character to its byte code, so 'I' becomes 73.
        /// </summary>
        public OBDCommand(string name, OBDCommandFamily family, char command, params byte[] arguments) : this(name, family, (byte)command, arguments)
        {
            
        }


        /// <summary>
        /// Rebuilds the display list with one entry per argument byte, each named after the
        /// command.
        /// </summary>
        private void BuildArgumentDisplay()
        {
            ArgumentDisplay.Clear();
            foreach (var argByte in this.Arguments)
            {
                if (this.Options != null && this.Options.ContainsKey(argByte))
                {
                    var text = (string)this.Options[argByte];
                }
                ArgumentDisplay.Add(new ValueName(argByte, Name));
            }
        }
        public Hashtable Options;


        /// <summary>
        /// Replaces the hex entry with three named vehicle types and selects the one matching the
        /// argument. An argument outside 1 to 3 leaves SelectedArgument null until Message_Package
        /// supplies a default.
        /// </summary>
        public OBDCommand(string name, OBDCommandFamily family, char command, TypeOfVehicle typeOfVehicle) : this(
            name, family, command, new[] { (byte)typeOfVehicle })
        {
            SelectedArgument = null;
            this.ArgumentDisplay.Clear();
            ArgumentDisplay.Add(new ValueName { Val = 1, Name = "Light Duty Vehicle" });
            ArgumentDisplay.Add(new ValueName { Val = 2, Name = "Heavy Duty Vehicle" });
            ArgumentDisplay.Add(new ValueName { Val = 3, Name = "Euro6 Heavy Duty Vehicle" });

             SelectedArgument = ArgumentDisplay.FirstOrDefault(e => e.Val == this.Arguments[0]);
        }
        /// <summary>
        /// Keeps the base constructor's single hex entry for the request byte.
        /// </summary>
        public OBDCommand(string name, OBDCommandFamily family, char command, SupportedProtocolsRequest request) : this(
            name, family, command, new[] { (byte)request })
        {
        }
        public OBDCommand(string name, OBDCommandFamily family, char command, OBDProtocol protocolRequest) : this(
            name, family, command, new[] { (byte)protocolRequest })
        {
            // Only family F with command 'I' gets the named list of seven protocols; any other
            // pairing keeps the hex entry.
            if (family == OBDCommandFamily.F && command == 'I')
            {
                SelectedArgument = null;
                this.ArgumentDisplay.Clear();
                ArgumentDisplay.Add(new ValueName { Val = 1, Name = "SAE J1850 PWM (ISO 11519)" });
                ArgumentDisplay.Add(new ValueName { Val = 2, Name = "SAE J1850 VPW (ISO 11519)" });
                ArgumentDisplay.Add(new ValueName { Val = 3, Name = "ISO 9141" });
                ArgumentDisplay.Add(new ValueName { Val = 4, Name = "KEYWORD 2000 - ISO 14230" });
                ArgumentDisplay.Add(new ValueName { Val = 5, Name = "CAN ISO 15765" });
                ArgumentDisplay.Add(new ValueName { Val = 6, Name = "SAE J1939" });
                ArgumentDisplay.Add(new ValueName { Val = 7, Name = "ISO 27145" });
                SelectedArgument = ArgumentDisplay.FirstOrDefault(e => e.Val == (byte)(protocolRequest));
            }
        }

    }
}

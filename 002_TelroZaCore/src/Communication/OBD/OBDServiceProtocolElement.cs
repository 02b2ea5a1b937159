/*
 * Decodes responses to service commands by choosing response definitions per PID instead of using
 * one fixed list. The constructor fills a dictionary from PID to definitions according to the
 * command's service code. getResponseItems reads the PID from the frame, looks up its definitions
 * and hands them to the base decoder. Services 1 and 9 are keyed by PID and service 3 by -1, while
 * any other service gets no definitions, so its responses decode to an empty list.
 */
using System;
using System.Collections.Generic;

namespace TelroZa.Core.Communication.OBD
{
    public class OBDServiceProtocolElement : OBDProtocolElement
    {
        /// <summary>
        /// Also counts the per-PID definitions, since the base constructor is given none.
        /// </summary>
        public override bool HasResponseProperties
        {
            get
            {
                return ResponsePropertyDefDictionary.Count > 0 || base.HasResponseProperties;
            }
        }
        /// <summary>
        /// Keys are PIDs, or -1 for responses that carry none.
        /// </summary>
        Dictionary<int, IList<ResponsePropertyDef>> ResponsePropertyDefDictionary = new Dictionary<int, IList<ResponsePropertyDef>>();

        public OBDServiceProtocolElement(OBDCommand command) : base(command)
        {
            IList<ResponsePropertyDef> responsePropertyDefs;
            switch (command.CommandCode)
            {
                // Service 1: a support bitmap for PID 0x00, then definitions for each named PID,
                // each stored as its own list.
                case 0x01:
                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        // This single Bit32 definition expands into 32 items numbered 1 to 32, one
                        // per bit of the four payload bytes.
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A1, BaseDataType.Bit32,
                            "PID {*} supported", "YES", "NO"));
                        ResponsePropertyDefDictionary[0x00] = responsePropertyDefs;
                        // Monitor status: each Bit definition reads one flag at its BitNumber,
                        // while DTC_CNT reads 7 bits as a SubByte.
                        responsePropertyDefs =
                            new List<ResponsePropertyDef>
                            {
                                new ResponsePropertyDef(BitNumber.A7, BaseDataType.Bit, "CEL/MIL", "ON", "OFF"),
                                new ResponsePropertyDef(BitNumber.A6, BaseDataType.SubByte, "DTC_CNT", 7,
                                    "Number of confirmed emissions-related DTCs available for display."),
                                new ResponsePropertyDef(BitNumber.B3, BaseDataType.Bit, "IGNITION",
                                    "Compression ignition monitors supported (e.g. Diesel engines)",
                                    "Spark ignition monitors supported (e.g. Otto or Wankel engines)"),
                                new ResponsePropertyDef(BitNumber.B2, BaseDataType.Bit, "Components Tests Available", "YES", "NO"), 
                                new ResponsePropertyDef(BitNumber.B6, BaseDataType.Bit, "Components Tests Incomplete", "YES", "NO"), 
                                new ResponsePropertyDef(BitNumber.B1, BaseDataType.Bit, "Fuel System Tests Available", "YES", "NO"), 
                                new ResponsePropertyDef(BitNumber.B5, BaseDataType.Bit, "Fuel System Tests Incomplete", "YES", "NO"), 
                                new ResponsePropertyDef(BitNumber.B0, BaseDataType.Bit, "Misfire Tests Available", "YES", "NO"), 
                                new ResponsePropertyDef(BitNumber.B4, BaseDataType.Bit, "Misfire Tests Incomplete", "YES", "NO"), 
                            };
                        ResponsePropertyDefDictionary[0x01] = responsePropertyDefs;
                        responsePropertyDefs = new List<ResponsePropertyDef>()
                        {
                            new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet, "Fuel Status", new Dictionary<int, string>{
                                    {1, "Open loop due to insufficient engine temperature"},
                                    {2, "Closed loop, using oxygen sensor feedback to determine fuel mix"},
                                    {4, "Open loop due to engine load OR fuel cut due to deceleration"},
                                    {8, "Open loop due to system failure"},
                                    {16, "Closed loop, using at least one oxygen sensor but there is a fault in the feedback system"},
                                })
                        };
                        ResponsePropertyDefDictionary[0x03] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet,
                            "Calculated engine load"));
                        ResponsePropertyDefDictionary[0x04] = responsePropertyDefs;
                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet,
                            "Engine coolant temperature"));
                        ResponsePropertyDefDictionary[0x05] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        // Byte2 goes through the same Count-byte copy as Octet and Byte4 in non-Z
                        // frames.
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Byte2,
                            "Engine speed"));
                        ResponsePropertyDefDictionary[0x0C] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet,
                            "Vehicle speed"));
                        ResponsePropertyDefDictionary[0x0D] = responsePropertyDefs;


                        responsePropertyDefs = new List<ResponsePropertyDef>()
                        {
                            new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet, "Fuel Type", new Dictionary<int, string>
                            {
                                    {0, "Not available"},
                                    {1, "Gasoline"},
                                    {2, "Methanol"},
                                    {3, "Ethanol"},
                                    {4, "Diesel"},
                                    {5, "LPG"},
                                    {6, "CNG"},
                                    {7, "Propane"},
                                    {8, "Electric"},
                                    {9, "Bifuel running Gasoline"},
                                    {10, "Bifuel running Methanol"},
                                    {11, "Bifuel running Ethanol"},
                                    {12, "Bifuel running LPG"},
                                    {13, "Bifuel running CNG"},
                                    {14, "Bifuel running Propane"},
                                    {15, "Bifuel running Electricity"},
                                    {16, "Bifuel running electric and combustion engine"},
                                    {17, "Hybrid Gasoline"},
                                    {18, "Hybrid Ethanol"},
                                    {19, "Hybrid Diesel"},
                                    {20, "Hybrid Electric"},
                                    {21, "Hybrid running electric and combustion engine"},
                                    {22, "Hybrid Regenerative"},
                                    {23, "Bifuel running diesel"}
                                })
                        };
                        

                        ResponsePropertyDefDictionary[0x51] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet,
                            "Battery life remaining"));
                        ResponsePropertyDefDictionary[0x5B] = responsePropertyDefs;
                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Octet,
                            "Engine oil temperature"));
                        ResponsePropertyDefDictionary[0x5C] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.Byte4,
                            "Distance travelled"));
                        ResponsePropertyDefDictionary[0xA6] = responsePropertyDefs;       
                    break;
                case 0x03:
                    // Service 3 responses carry no PID, so getResponseItems leaves pid at -1 and
                    // finds this entry. Each stored code becomes its own item.
                    responsePropertyDefs = new List<ResponsePropertyDef>()
                    {

                        new ResponsePropertyDef(BitNumber.A7, BaseDataType.DTCArray, "Stored DTC #{*}")
                    };
                    ResponsePropertyDefDictionary[-1] = responsePropertyDefs;
                    break;
                case 0x09:
                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        // The VIN is an AlphanumericArray. In Z frames the decoder joins the item
                        // payloads; in other frames it joins the 4-byte payloads of 6-byte items.
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.A7, BaseDataType.AlphanumericArray,
                            "Serial no. (VIN)", OBDCommandFamily.R, 17));
                        ResponsePropertyDefDictionary[0x02] = responsePropertyDefs;
                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        // In Z frames, the byte index derived from each definition's BitNumber
                        // selects which item the value comes from, so the definitions in one list
                        // read different items of the same response.
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.B7, BaseDataType.DoubleD1,
                            "Total Distance Travelled", OBDCommandFamily.Z, -1));
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.D7, BaseDataType.DoubleD2,
                            "Total Fuel Consumed", OBDCommandFamily.Z, -1));

                        ResponsePropertyDefDictionary[0x17] = responsePropertyDefs;
                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.B7, BaseDataType.DoubleD1,
                            "Total Distance - Engine Off", OBDCommandFamily.Z, -1));
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.D7, BaseDataType.DoubleD1,
                            "Total Distance - Engine On", OBDCommandFamily.Z, -1));
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.F7, BaseDataType.DoubleD1,
                            "Total Distance - Increased Charging", OBDCommandFamily.Z, -1));
                        ResponsePropertyDefDictionary[0x1A] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.B7, BaseDataType.DoubleD2,
                            "Total Fuel Consumed - Charge Depleting", OBDCommandFamily.Z, -1));
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.D7, BaseDataType.DoubleD2,
                            "Total Fuel Consumed - Increased Charging", OBDCommandFamily.Z, -1));
                        ResponsePropertyDefDictionary[0x1B] = responsePropertyDefs;

                        responsePropertyDefs = new List<ResponsePropertyDef>();
                        responsePropertyDefs.Add(new ResponsePropertyDef(BitNumber.F7, BaseDataType.DoubleD1,
                            "Total Grid Energy Into Battery", OBDCommandFamily.Z, -1));
                        ResponsePropertyDefDictionary[0x1C] = responsePropertyDefs;
                    break;
            }
        }
        /// <summary>
        /// Converts 1-based byte and bit numbers into a 0-based flat bit index, so byte 2, bit 3
        /// gives 8 + 2 = 10.
        /// </summary>
        private int BitNumberx(int ByteNum, int subBitNum)
        {
            return (ByteNum - 1) * 8 + (subBitNum - 1);
        }
        private int BitNumbery(char[] bitnum)
        {
            // A --> 0
            // B --> 8
            return (bitnum[0] - 'A') * 8 + (bitnum[1] - 1);
        }
        /// <summary>
        /// Returns null for PIDs without definitions, which the base decoder turns into an empty
        /// list.
        /// </summary>
        protected IList<ResponsePropertyDef> getResponsePropertyDefs(int pid)
        {
            if (ResponsePropertyDefDictionary.ContainsKey(pid))
            {
                return ResponsePropertyDefDictionary[pid];
            }  
            
            return null;
        }
        /// <summary>
        /// Takes the PID from byte 4 of a Z frame or byte 3 of an R frame, the same positions
        /// OBDCommandTable uses, and only for command codes 1, 2, 5 and 9. The code checked is the
        /// configured command's, not the frame's. Example: an R frame with 0x0D at index 3, for a
        /// service 1 command, uses the vehicle speed definition.
        /// </summary>
        public override IList<ResponseItem> getResponseItems(byte[] data)
        {
            int pid = -1;
            if(data[0] == (byte)OBDCommandFamily.Z || data[0] == (byte)OBDCommandFamily.R)
                if(Command.CommandCode == 1 ||
                    Command.CommandCode == 2 ||
                    Command.CommandCode == 5 ||
                    Command.CommandCode == 9)
                {
                    if (data[0] == (byte) OBDCommandFamily.Z)
                        pid = data[4];
                    else
                        pid = data[3];
                }
                    
                
            
            // Any other frame keeps pid -1, which matches only the service 3 entry.
            var responsePropertyDefs = this.getResponsePropertyDefs(pid);
            return this.getResponseItems(data, responsePropertyDefs);
        }
    }
}

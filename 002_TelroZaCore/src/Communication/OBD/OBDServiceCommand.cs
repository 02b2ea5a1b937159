/*
 * Builds service commands whose argument is a PID, with a named list of PIDs for the service so
 * that one can be picked. The base constructor's hex entry is discarded and replaced by a list
 * chosen by service code: named PIDs for services 1 and 9, one entry for service 2, none for
 * service 3, and the generic PIDs 1 to 10 for any other service. The first argument then selects
 * its matching entry. When there is exactly one argument, Message_Package sends that entry's value
 * as the PID byte.
 */
using System.Linq;

namespace TelroZa.Core.Communication.OBD
{
    public class OBDServiceCommand : OBDCommand
    {
        /// <summary>
        /// Needs at least one argument, since Arguments[0] is read after the list is built.
        /// </summary>
        public OBDServiceCommand(string name, OBDCommandFamily family, byte service, params byte[] arguments)
            : base(name, family, service, arguments)
        {
            SelectedArgument = null;
            ArgumentDisplay.Clear();
            switch (service)
            {
                case 0x01:
                    ArgumentDisplay.Add(new ValueName { Val = 0x00, Name = "PIDs supported[01 - 20]" });
                    ArgumentDisplay.Add(new ValueName
                    {
                        Val = 0x01,
                        Name = "Monitor status since DTCs cleared",
                        Note = "Includes malfunction indicator lamp(MIL), status and number of DTCs, components tests, DTC readiness checks"
                    });
                    ArgumentDisplay.Add(new ValueName { Val = 0x02, Name = "Freeze DTC" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x03, Name = "Fuel system status" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x05, Name = "Engine coolant temperature" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x0C, Name = "Engine speed" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x0D, Name = "Vehicle speed" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x51, Name = "Fuel type" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x5B, Name = "Battery life remaining" });
                    ArgumentDisplay.Add(new ValueName { Val = 0x5C, Name = "Engine oil temperature" });
                    ArgumentDisplay.Add(new ValueName { Val = 0xA6, Name = "Distance traveled (km)" });
                    break;
                case 0x02:
                    ArgumentDisplay.Add(new ValueName
                    {
                        Val = 0x02,
                        Name = "DTC that caused freeze frame to be stored."
                    });
                    break;
                case 0x09:
                    {
                        ArgumentDisplay.Add(new ValueName
                        {
                            Val = 0x02,
                            Name = "Serial No (VIN)"
                        });
                        ArgumentDisplay.Add(new ValueName
                        {
                            Val = 0x17,
                            Name = "Total Distance and Fuel"
                        });
                        ArgumentDisplay.Add(new ValueName
                        {
                            Val = 0x1A,
                            Name = "Distance Subtotals"
                        });
                        ArgumentDisplay.Add(new ValueName
                        {
                            Val = 0x1B,
                            Name = "Fuel Subtotals"
                        });
                        ArgumentDisplay.Add(new ValueName
                        {
                            Val = 0x1C,
                            Name = "Battery charge"
                        });
                    }

                    break;
                // Service 3 gets no list, so no entry is selected here; Message_Package later adds
                // a hex entry for the first argument and selects it.
                case 0x03:
                    break;
                default:
                    // Labels run from "PID 1" to "PID 10", with values 1 to 10.
                    for (int i = 1; i < 11; i++)
                    {
                        ArgumentDisplay.Add(new ValueName { Val = (byte)i, Name = "PID " + i });
                    }
                    break;
            }
            // An argument with no listed entry falls back to the first entry. Service 1 with
            // argument 0x07 selects 0x00, and that value, not 0x07, is what gets sent.
            SelectedArgument = ArgumentDisplay.FirstOrDefault(e => e.Val == Arguments[0]);
            if(SelectedArgument == null)
                if (ArgumentDisplay != null)
                {
                    
                    if(ArgumentDisplay.Count>0)
                        SelectedArgument = ArgumentDisplay[0];

                }

        }
    }
}

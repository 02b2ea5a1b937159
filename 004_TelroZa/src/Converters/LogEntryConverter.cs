/*
 * Renders a communication log entry as a one-line label for a Xamarin.Forms binding. AsString
 * picks the decoder from the entry's log type, protocol, equipment name and direction. It turns
 * the numeric command into the name of the matching enum member, or into a command table lookup,
 * and otherwise falls back to the equipment and the raw command number. Convert wraps it so that
 * any exception or non-entry value yields an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using TelroZa.Core;
using TelroZa.Core.Models;
using TelroZa.Core.Communication;
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication.OBD;

namespace TelroZa.Converters
{
    public class LogEntryConverter : IValueConverter
    {
        /// <summary>
        /// One command table per converter instance, used only to name commands for 4350- equipment
        /// from the raw data and direction.
        /// </summary>
        private OBDCommandTable obdCommandTable = new OBDCommandTable();
        public string AsString(CommLogEntry entry)
        {
            // A log type of -1 marks an application version entry, shown as "App v." followed by
            // its text.
            if (entry.LogType == -1)
                return(string.Format("App v. {0}",entry.Text));
            else if (entry.Protocol == ConnectionProtocol.TCA)
            {
                if(entry.Direction == CommunicationDirection.Out)
                {
                    // Request names are tried before send names, so a number defined in both enums
                    // shows as the request.
                    if (Enum.IsDefined(typeof(CommRequest), entry.Command))
                        return (string.Format("{0}", ((CommRequest)entry.Command).ToString()));
                    else if (Enum.IsDefined(typeof(CommSend), entry.Command))
                        return (string.Format("{0}", ((CommSend)entry.Command).ToString()));
                }
                else if(entry.Direction == CommunicationDirection.In)
                {
                    // Received commands append the text in parentheses when it is not blank;
                    // otherwise the label ends in a trailing space.
                    if (Enum.IsDefined(typeof(CommReceive), entry.Command))
                        return (string.Format("{0} {1}", ((CommReceive)entry.Command).ToString(), (string.IsNullOrWhiteSpace(entry.Text) ? "" : "(" + entry.Text + ")")));
                }
            }
            else if(entry.Protocol == ConnectionProtocol.CAP)
            {
                // Equipment names are matched by substring in this order, so a name containing
                // both TCA32 and BMSTCA30 is decoded as TCA32; a null Equipment throws and ends as
                // an empty label in Convert.
                if (entry.Equipment.Contains("TCA32"))
                {
                    if (Enum.IsDefined(typeof(WIN3200), entry.Command))
                        return (string.Format("{0} {1}", entry.Equipment, ((WIN3200)entry.Command).ToString()));
                }
                else if(entry.Equipment.Contains("BMSTCA30"))
                {
                    if((entry.Command > -1))
                    {
                        if (Enum.IsDefined(typeof(CommCap3030.Cap3030Command), entry.Command))
                            return (string.Format("{0} {1}", entry.Equipment, ((CommCap3030.Cap3030Command)entry.Command).ToString()));
                        else if (entry.Command < 256)
                        {
                            int nValue = 256 - entry.Command;
                            if (Enum.IsDefined(typeof(CommCap3030.Cap3030Command), nValue))
                                return (string.Format("{0} {1}", entry.Equipment, ((CommCap3030.Cap3030Command)nValue).ToString() + "*"));
                        }
                    }
                    else
                    {
                        return (string.Format("{0} {1}", entry.Equipment, "Unknown"));
                    }
                }
                else if (entry.Equipment.Contains("4350-"))
                {
                    return (string.Format("{0} {1}", entry.Equipment, obdCommandTable.GetCommandName(entry.RawData, entry.IsDirectionOut)));
                }
            }
            else if (entry.Protocol == ConnectionProtocol.X200 || entry.Protocol == ConnectionProtocol.X010)
            {
                // Only equipment named exactly X010 uses the X010 enums; every other X200 or X010
                // entry is decoded with the X200 enums.
                if (entry.Equipment == "X010")
                {
                    if (entry.IsDirectionOut)
                    {
                        if (Enum.IsDefined(typeof(X010_IR), entry.Command))
                            return (string.Format("{0} {1}", entry.Equipment, ((X010_IR)entry.Command).ToString()));
                    }
                    else
                    {
                        if (Enum.IsDefined(typeof(X010_Packet), entry.Command))
                            return (string.Format("{0} {1}", entry.Equipment, ((X010_Packet)entry.Command).ToString()));
                    }
                }
                else
                {
                    if (entry.IsDirectionOut)
                    {
                        // Outgoing X200 commands not defined as requests are cast to X200_IR
                        // without a check, so an undefined number prints as digits through the
                        // enum's ToString.
                        if (Enum.IsDefined(typeof(X200_Request), entry.Command))
                            return (string.Format("{0} {1} {2}", entry.Equipment, "Request", ((X200_Request)entry.Command).ToString()));
                        else
                            return (string.Format("{0} {1}", entry.Equipment, ((X200_IR)entry.Command).ToString()));
                    }
                    else
                    {
                        if (Enum.IsDefined(typeof(X200_Packet), entry.Command))
                            return (string.Format("{0} {1}", entry.Equipment, ((X200_Packet)entry.Command).ToString()));
                    }
                }
            }
            // Every unmatched case ends here, showing the equipment followed by the command as a
            // number.
            return (string.Format("{0} {1}", entry.Equipment, entry.Command));
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sRet = string.Empty;
            try
            {
                // Anything other than a CommLogEntry, and any exception from AsString, gives an
                // empty string rather than failing the binding.
                if (value is CommLogEntry)
                    sRet = AsString((CommLogEntry)value);
            }
            catch { }
            return sRet;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}

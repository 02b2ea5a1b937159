/*
 * A log entry: its DateTime and string forms of it, a type code, and its raw data as hex, as text
 * and as a size.
 */
using System;
using TelroZa.Core;
using SQLite;
using Xamarin.Essentials;

namespace TelroZa.Core.Models
{
    public interface ILog
    {
        DateTime LogDateTime { get; }
        string LogTimeOnly { get; }
        string LogDateOnly { get; }
        string LogDateOrTime { get; }
        int LogType { get; }

        string AsHex { get; }
        string RawDataAsString { get; }
        int DataSize { get; }
    }
}

/*
 * Holds a timestamp and a method name, and formats them as one line with the time down to
 * milliseconds.
 */
using System;

namespace TelroZa.Core.AppControl
{
    public class LogEntry
    {
        public DateTime LogTime { get; set; }
        public string MethodName { get; set; }

        public LogEntry(DateTime logTime, string methodName)
        {
            LogTime = logTime;
            MethodName = methodName;
        }

        public override string ToString()
        {
            return LogTime.ToString("yyyy-MM-dd hh:mm:ss:fff") + "   :   " + MethodName;
        }
    }


}

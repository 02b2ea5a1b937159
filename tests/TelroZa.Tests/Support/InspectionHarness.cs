using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TelroZa.Devices.Station;

namespace TelroZa.Tests
{
    /// <summary>
    /// Waits for what a device or the station does in the background (the headlight, tint and tyre
    /// tests): polls the condition until it holds or the time is up.
    /// </summary>
    public static class InspectionWait
    {
        public static bool Until(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}

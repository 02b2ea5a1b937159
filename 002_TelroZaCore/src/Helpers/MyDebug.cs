/*
 * Keeps one stopwatch start time in static fields shared by all callers; WriteTimePassed reports
 * the seconds since the last reset, restarts the clock and shows the text in an alert.
 */
using TelroZa.Core.Services;
using System;
using System.Threading.Tasks;

namespace TelroZa.Core.Helpers;

public class MyDebug {
    private const int leftMargin = 35;
    private static string LeftPadding = new string(' ', leftMargin);
    public static bool includeTimeStamp = false;
    private static DateTime zeroTime;

    private static string LableLeftPadded(string label) {
        // Right-aligns the label in a 35-character column; a label longer than 33 characters makes
        // the space count negative and throws.
        string temp = new string(' ', leftMargin - label.Length - 2) + label + ": ";
        return temp;
    }

    public static void Write(string text) {
    }

    public static void Write(string label, string text) {
    }

    public static void ResetStopWatch(string text = "") {
        zeroTime = DateTime.Now;
        if (text != "") {
            Write(text);
        }
    }

    public static void WriteTimePassed(string text = "") {
        // Before any ResetStopWatch call, zeroTime is the default DateTime, so the span is very
        // large.
        var timeSpan = DateTime.Now - zeroTime;
        var textOutPut = "";
        if (text != "") {
            textOutPut = text + " ";
        }

        textOutPut += timeSpan.TotalSeconds;
        Write(textOutPut);
        ResetStopWatch("");
        Task.Run(() => LocatorService.DialogMessage.Alert(textOutPut));
    }

}

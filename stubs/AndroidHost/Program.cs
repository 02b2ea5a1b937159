// Stands in for what Android does to start the app: it creates the launcher activity
// (TelroZa.Droid.MainActivity), calls its OnCreate through the Instrumentation, and runs the main
// loop, here on the console: the app's page is printed and commands are read from standard input
// (see ConsoleHost) until quit or the end of the input.
using System;
using Android.App;
using TelroZa.Droid;
using Xamarin.Forms.Platform.Android;

namespace TelroZa.AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            MainActivity activity = new MainActivity();
            new Instrumentation().CallActivityOnCreate(activity, null);
            ConsoleHost.RunMainLoop(Console.In, Console.Out);
        }
    }
}

using System;
using System.Collections.Generic;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core
{
    /// <summary>
    /// Global state shared by the station protocol, the tests and the screens.
    /// </summary>
    public static class MyVar
    {
        /// <summary>
        /// Brake system numbers; BrakeSystem holds one of them and is also the address byte of
        /// the station packets sent for a test.
        /// </summary>
        public const byte BSX010 = (byte)BrakeSystemIdentifier.X010;
        public const byte BSX200 = (byte)BrakeSystemIdentifier.X200;
        public const byte BSX210 = (byte)BrakeSystemIdentifier.X210;

        /// <summary>
        /// The brake system in use; X010 until set.
        /// </summary>
        public static byte BrakeSystem { get; set; } = BSX010;

        public static string CRLF { get; set; } = "\r\n";

        /// <summary>
        /// Set when the connected Capelec smoke tester turns out to be a CAP8530.
        /// </summary>
        public static bool CapUsingCAP8530 { get; set; }

        /// <summary>
        /// Bluetooth name of the tester in use, written into the result packets.
        /// </summary>
        public static string CurrentBTname { get; set; } = string.Empty;

        /// <summary>
        /// Class group of the current vehicle.
        /// </summary>
        public static int CurrentClassGroup { get; set; }

        /// <summary>
        /// Ticks of 30 December 1899, day zero of a Delphi time.
        /// </summary>
        public static long DelphiTime { get; set; } = new DateTime(1899, 12, 30).Ticks;

        /// <summary>
        /// Per test, whether the values were collected from the device (true) or typed in.
        /// </summary>
        public static DoneManuelAutoFlags DoneManuelAuto { get; set; } = new DoneManuelAutoFlags();

        /// <summary>
        /// The empty GUID as the station writes GUIDs: 38 characters with braces.
        /// </summary>
        public static string EmptyGuid { get; set; } = "{00000000-0000-0000-0000-000000000000}";

        /// <summary>
        /// GUID of the equipment used for the current test; the empty GUID until set.
        /// </summary>
        public static string EquidmentGuid { get; set; } = EmptyGuid;

        /// <summary>
        /// The station's test items, by item id.
        /// </summary>
        public static Dictionary<int, TTestRecord> ItemList { get; set; } = new Dictionary<int, TTestRecord>();

        public static bool LiquefiedPetroleumGas_Selected { get; set; }

        /// <summary>
        /// When the running session started; the application start until set.
        /// </summary>
        public static DateTime StartTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Set once a test status has arrived from the station.
        /// </summary>
        public static bool StatusReceived { get; set; }

        /// <summary>
        /// GUID of the logged-in operator; the empty GUID until someone logs in.
        /// </summary>
        public static string UserGuid { get; set; } = EmptyGuid;
    }

    /// <summary>
    /// Per test type, true when the values were collected from the device automatically and false
    /// when they were entered by hand.
    /// </summary>
    public class DoneManuelAutoFlags
    {
        public bool Gas;
        public bool Light;
        public bool Smoke;
        public bool Speed;
    }
}

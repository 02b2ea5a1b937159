/*
 * Adds device lookup and a guarded connect on top of the Android RFCOMM transport. Connect
 * resolves the target name and lets the base connect. It then confirms that a bonded device
 * matches the name and starts listening for incoming data. The lookups read the adapter's
 * bonded-device list, match names by substring and turn matching entries into the core's known
 * tester definitions. The system-management service is only used to check Bluetooth permission
 * before testers are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using TelroZa.Core;
using TelroZa.Core.Communication;
using TelroZa.Core.Helpers;
using Java.Lang;
using Java.Util;
using DroidLib.Services;
using Android.Views.Animations;
using Android.Content;
using CommonServiceLocator;
using TelroZa.Core.Services.Interfaces;

namespace DroidLib.Communication
{
    public class Bluetooth : BluetoothAndroid
    {
        ISystemManagement systemManagement;
        /// <summary>
        /// Rejects overlapping Connect calls. It is a plain field, not an atomic lock, and the
        /// finally block clears it on every exit from the guarded section.
        /// </summary>
        bool criticalLocked = false;

        /// <summary>
        /// Chaining runs the two-argument constructor first, which stores null. The body then
        /// replaces it with the locator's instance, so the service locator must be set up before
        /// this constructor runs.
        /// </summary>
        public Bluetooth() : this(string.Empty, null)
        {
            systemManagement = ServiceLocator.Current.GetInstance<ISystemManagement>();
        }

        public Bluetooth(string bluetoothname, ISystemManagement systemManagement) : base(bluetoothname)
        {
            this.systemManagement = systemManagement;
        }

        public override async Task<bool> Connect(string name)
        {
            if (criticalLocked)
                return false;

            criticalLocked = true;

            try
            {
                // Drops any existing socket without waiting on the write lock before the new
                // attempt.
                CloseConnection(false);
                // An empty name reuses the stored DeviceName. When both are empty there is nothing
                // to connect to.
                if ((name == "") && (this.DeviceName == ""))
                    return false;

                if (name != "")
                {
                    this.DeviceName = name;
                }

                await base.Connect(this.DeviceName);

                var devices = Adapter?.BondedDevices;
                // Substring match: a name of "BM" accepts a bonded device named "BM-1234", and the
                // first match in the bonded list wins.
                var device = devices?.FirstOrDefault(c => c.Name.Contains(DeviceName));
                if (string.IsNullOrWhiteSpace(device?.Address))
                {
                    // No bonded device matches, so the intention becomes HoldConnection and the
                    // call reports failure.
                    Intention = ConnectionBase.ConnectIntention.HoldConnection;
                    return false;
                }

                try
                {
                    ConnectedNow();
                    base.ListenForIncomingMessages();
                    criticalLocked = false;
                    return true;
                }
                catch (System.Exception dex)
                {
                    Connected = false;
                    criticalLocked = false;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                return false;
            }
            finally
            {
                // Runs on every path inside try, including the early returns, so a failed connect
                // never leaves later calls rejected.
                criticalLocked = false;
            }
        }

        public override async Task<IEnumerable<string>> RetrieveAvailableDeviceNames(bool useBmFilter)
        {
            var devices = Adapter?.BondedDevices;
            if (devices == null)
                return null;

            // Returns null, not an empty sequence, when there is no adapter or bonded list. The
            // filter compares upper-cased names, so "bm-2" and "BM-2" both pass. The result is
            // evaluated lazily over the bonded collection.
            return useBmFilter ? devices.Where(device => device.Name.ToUpper().StartsWith("BM"))
                                       .Select(device => device.Name)
                                : devices.Select(device => device.Name);
        }

        public override async Task<List<InspectionTester>> RetrieveAvailableDevices(TelroZa.Core.InspectionTest.TestType testType)
        {
            List<InspectionTester> list = new List<InspectionTester>();

            try
            {
                // SystemManagement.BluetoothPermissionsGranted returns true, so with that
                // implementation this check passes.
                if (!systemManagement.BluetoothPermissionsGranted())
                { return list; }

                var devices = Adapter?.BondedDevices;
                if (devices == null)
                    return list;

                foreach (BluetoothDevice device in devices)
                {
                    // Picks the first known tester that supports the test type and whose
                    // BluetoothName is contained in the device name. Devices with no match are
                    // skipped.
                    InspectionTester tester = TelroZa.Core.KnownBluetoothTesters.Instance.FirstOrDefault(t => t.CanTest(testType) && device.Name.Contains(t.BluetoothName));
                    if (tester != null)
                    {
                        // The clone keeps the shared known-tester entry unchanged while its name
                        // is replaced with the full device name. For example, tester "BM-5" found
                        // as device "BM-5 0042" is listed as "BM-5 0042".
                        tester = tester.Clone();
                        tester.BluetoothName = device.Name;
                        list.Add(tester);
                    }
                }
            }
            catch { }
            // An exception ends the scan, and the testers collected so far are returned.
            return list;
        }

        public async Task<List<InspectionTester>> UpdateAvailableTesters()
        {
            List<InspectionTester> list = new List<InspectionTester>();
            var devices = Adapter?.BondedDevices;
            if (devices == null)
                return list;

            // Unlike RetrieveAvailableDevices, this returns the shared known-tester instances
            // themselves, each at most once, whenever any bonded device name contains its
            // BluetoothName. It does not filter by test type.
            list.AddRange(KnownBluetoothTesters.Instance.Where(tester => devices.Any(t => t.Name.Contains(tester.BluetoothName))));
            return list;
        }
    }
}

/*
 * Represents one paired Bluetooth tester, identified by its display name. The constructor looks up
 * the tester type with KnownBluetoothTesters and takes a two-digit lane from the text after the
 * first dash. RenameDevice opens an SPP connection from LocatorService and sends "///", with a
 * 6-second wait on each side. It then writes a fixed sequence of AT commands that set the new name
 * (tester Bluetooth name plus lane) and the tester's config, and disposes the connection.
 * UpdateOnlineStatus connects briefly and reports the result through Online, which raises
 * PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Services;
// ReSharper disable All

namespace TelroZa.Core.Communication
{
    public class PairedDeviceInfo : INotifyPropertyChanged
    {
        private OnlineStatus online;

        public string DisplayName { get; }
        public string PendingDisplayName { get; private set; }
        public InspectionTester InspectionTester { get; }
        public string Lane { get; private set; }

        public OnlineStatus Online
        {
            get { return online; }
            private set
            {
                online = value;
                OnPropertyChanged(this, new PropertyChangedEventArgs("Online"));
            }
        }

        public string Tester { get; private set; }

        public PairedDeviceInfo(string displayName)
        {
            InspectionTester = KnownBluetoothTesters.Instance.GetBluetoothTester(displayName);
            DisplayName = displayName;

            // When no known tester matches, Tester falls back to the display name plus " unknown".
            if (InspectionTester != null)
            {
                Tester = InspectionTester.Description;
            }
            else
            {
                Tester = displayName + " unknown";
            }

            // With no dash, IndexOf gives -1, so the whole name is parsed. For example, "X-7"
            // gives 7 and Lane "07", while "X" fails to parse and gives "00".
            if (!int.TryParse(DisplayName.Substring(DisplayName.IndexOf("-", System.StringComparison.Ordinal) + 1),
                out var retVal))
            {
                retVal = 0;
            }

            Lane = retVal.ToString("00");
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public async Task<bool> RenameDevice(InspectionTester newDisplayname, int newLaneNumber,
            bool isDiscoverable = true, bool easyPin = true)
        {
            var bluetooth = LocatorService.BluetoothService(DisplayName);

            try
            {
                // Connection exceptions are swallowed, so the Connected check below decides
                // whether renaming goes ahead.
                await bluetooth.ConnectSPP("");
            }
            catch
            {
            }

            if (!bluetooth.Connected)
            {
                return false;
            }

            await Task.Delay(6000);
            ((IConnectionBase)bluetooth).Send("///", false);

            await Task.Delay(6000);

            var commands = new List<string>
            {
                "AT*AGLC=0,1",
                "AT*AGCM=2,1",
                "AT*AGDM=3,1",
                "AT*AGPM=2,1",
                "AT*AGFP=\"0\",1",
                "AT*AGSaM=1,1",
                "AT*ADDSP=0,1",
                "AT*AGMSP=1,1",
                "AT*ADDCP=255,1",
                "AT*ADNRP=0,1",
                "AT*AMSIT=1,1",
                "AT*AMET=5000,5000,1",
                "AT*AMLP=0,0,1",
                "AT*AMMP=255,1",
                "AT*AMWFM=1,6,1",
                "AT*AMPM=1,1",
                "AT*ACCB=1,1",
                "AT*AMDS=1,1,1",
                "AT*AMWS=0,0,0,0,0,1"
            };

            // These replacements use fixed positions 2 and 4, so they must run before the Insert
            // calls below shift the list.
            if (!isDiscoverable)
            {
                commands[2] = "AT*AGDM=1,1";
            }

            if (!easyPin)
            {
                commands[4] = "AT*AGFP=\"YOUR_PAIRING_PIN\",1";
            }

            // The lane is zero-padded to two digits; for example, lane 5 becomes "05".
            PendingDisplayName = newDisplayname.BluetoothName + newLaneNumber.ToString("D2");

            // The name command goes first, and the config command is inserted just before the
            // AT*AMLP entry.
            commands.Insert(0, $"AT*AGLN=\"{PendingDisplayName}\",1");
            var idx = commands.IndexOf("AT*AMLP=0,0,1");

            commands.Insert(idx, $"AT*AMRS={newDisplayname.BluetoothConfig}");
            // Each command ends with a carriage return and is followed by a 100 ms pause. No reply
            // is read, so returning true only means the writes were made.
            foreach (var command in commands)
            {
                ((IConnectionBase)bluetooth).Send($"{command}\r", false);
                await Task.Delay(100);
            }

            bluetooth.Dispose();

            return true;
        }

        private async Task UpdateOnlineStatus()
        {
            var bluetooth = LocatorService.BluetoothService(DisplayName);
            
            await ((IConnectionBase)bluetooth).Connect();
            await Task.Delay(500);
            // Online reflects whether the connection was up after the 500 ms wait, and setting it
            // raises PropertyChanged.
            Online = bluetooth.Connected ? OnlineStatus.Online : OnlineStatus.Offline;
            bluetooth.Disconnect();
        }
    }
}

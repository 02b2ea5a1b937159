/*
 * Runs a speed test against a speedometer device and keeps one row of measured and target values
 * per run. Start subscribes ReceiveData to the communication, and ExtractData parses each packet
 * into the live Data object. DataList holds one SpeedData row per stored Target loaded through
 * IDataService. testCount is the 1-based row in use: LoadNextTarget, LoadPreviousTarget and
 * ClearLast move it, and LoadTarget copies that row's stored target into Data. Save drops an empty
 * current row and sends the list with StartTime to the communication host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.AppControl;
using System.Collections.ObjectModel;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Communication;
using TelroZa.Core.ViewModels;
using CommonServiceLocator;
using Autofac;

namespace TelroZa.Core.InspectionTest
{
    /// <summary>
    /// One measurement row. Measured speed and distance go through SetProperty and the matching
    /// callback, device fields are plain fields filled from packets without notification, and
    /// target values live in TargetObj.
    /// </summary>
    public class SpeedData : ViewModelBase
    {
        public ushort Acc;
        public ushort AverageSpeed;
        public bool DistanceLocked;
        public ushort MaxSpeed;
        public ushort MinSpeed;
        public float speed;
        public bool SpeedLocked;
        public byte Station;
        public byte Lastseq;
        public ushort SwVersion;
        public uint TimeStamp;
        public ushort TotalPulseCounter;

        private float distance;
        public float Distance
        {
            get
            {
                return distance;
            }
            set
            {
                SetProperty(ref distance, value);
                DistanceHasChanged?.Invoke(value);
            }
        }

        public Action<float> DistanceHasChanged;

        public int No { get; set; }

        public float Speed
        {
            get
            {
                return speed;
            }
            set
            {
                SetProperty(ref speed, value);
                SpeedHasChanged?.Invoke(value);
            }
        }

        public Action<float> SpeedHasChanged;

        public Target TargetObj { get; set; }
        public Action<float> TargetSpeedHasChanged;

        /// <summary>
        /// Reads 0 when TargetObj is null; setting writes through to TargetObj, so the value lands
        /// in whatever Target object this row was built with.
        /// </summary>
        public double TargetDistance
        {
            get
            {
                return TargetObj != null ? TargetObj.Distance : 0;
            }
            set
            {
                TargetObj.Distance = (float)value;
                OnPropertyChanged("TargetDistance");
                TargetDistanceHasChanged?.Invoke((float)value);
            }
        }

        public Action<float> TargetDistanceHasChanged;

        public double TargetSpeed
        {
            get
            {
                return TargetObj != null ? TargetObj.Speed : 0;
            }
            set
            {
                TargetObj.Speed = (float)value;
                OnPropertyChanged("TargetSpeed");
                TargetSpeedHasChanged?.Invoke((float)value);
            }
        }

        /// <summary>
        /// Relative deviation of measured from target speed: Speed 45 with TargetSpeed 50 gives |1
        /// - 0.9| = 0.1, so SpeedDiffPct is 10. Either value at zero or below gives 0.
        /// </summary>
        public double SpeedDiff
        {
            get
            {
                if ((TargetSpeed > 0) && (Speed > 0))
                    return Math.Abs(1 - Math.Abs((Speed / TargetSpeed)));
                return 0;                
            }
        }

        public double SpeedDiffPct
        {
            get
            {
                return 100 * (SpeedDiff);
            }
        }

        /// <summary>
        /// Same ratio as SpeedDiff, applied to distance: Distance 105 against TargetDistance 100
        /// gives 0.05, or 5 percent.
        /// </summary>
        public double DistanceDiff
        {
            get
            {
                if ((TargetDistance > 0) && (Distance > 0))
                    return Math.Abs(1 - Math.Abs((Distance / TargetDistance)));
                return 0;                
            }
        }

        public double DistanceDiffPct
        {
            get
            {
                return 100 * (DistanceDiff);
            }
        }


        private bool FFirst;
        
        /// <summary>
        /// Creates its own new Target numbered no rather than using a stored one.
        /// </summary>
        public SpeedData(int no)
        {
            TargetObj = new Target(no);

            No = no;
            speed = 0;
            distance = 0;
        }
        /// <summary>
        /// Shares the given Target; reassigning its Speed and Distance through the setters leaves
        /// the values unchanged but raises the target change notifications.
        /// </summary>
        public SpeedData(Target target)
        {
            TargetObj = target;
            No = target.No;

            TargetSpeed = target.Speed;
            TargetDistance = target.Distance;
        }


        /// <summary>
        /// The copy gets a fresh Target numbered newNo and only measured and target values; unlike
        /// CopyTo, it leaves out AverageSpeed, MinSpeed and MaxSpeed.
        /// </summary>
        public SpeedData Clone(int newNo)
        {
            return new SpeedData(newNo)
            {
                Distance = this.Distance,
                Speed = this.Speed,
                TargetSpeed = this.TargetSpeed,
                TargetDistance = this.TargetDistance,                
            };
            
        }

        /// <summary>
        /// Target values are written through the receiver's TargetObj, so they land in whatever
        /// Target that row holds.
        /// </summary>
        public void CopyTo(SpeedData speeddata)
        {

            speeddata.Distance = this.Distance;
            speeddata.Speed = this.Speed;
            speeddata.TargetSpeed = this.TargetSpeed;
            speeddata.TargetDistance = this.TargetDistance;
            speeddata.AverageSpeed = this.AverageSpeed;
            speeddata.MinSpeed = this.MinSpeed;
            speeddata.MaxSpeed = this.MaxSpeed;
        }
        
        /// <summary>
        /// Resets only measured values; targets are kept.
        /// </summary>
        public void Clear()
        {
            Distance = 0;
            Speed = 0;
            AverageSpeed = 0;
            MinSpeed = 0;
            MaxSpeed = 0;
        }

        /// <summary>
        /// True only when a positive speed was measured and Distance is not exactly 10000.
        /// </summary>
        public bool Valid()
        {
            return ((Speed > 0) && (Distance != 10000));
        }

    }

    /// <summary>
    /// UseDistanceTarget and UseSpeedTarget are true when any row has a positive target of that
    /// kind; an empty collection gives false.
    /// </summary>
    public class SpeedTestDataCollection : ObservableCollection<SpeedData>
    {
        public bool UseDistanceTarget
        {
            get
            {
                foreach (SpeedData data in this)
                {
                    if (data.TargetDistance > 0)
                        return true;
                }
                return false;
            }
        }

        public bool UseSpeedTarget
        {
            get
            {
                foreach (SpeedData data in this)
                {
                    if (data.TargetSpeed > 0)
                        return true;
                }
                return false;
            }
        }
    }


    public class SpeedTest : TestBase
    {
        private const int defaultTargetRowCount = 1;
        private IDataService dataService;
        private byte irCmd;
        private byte irCount;
        private bool rotating;
        private byte speedUnit;
        private byte status;


        public SpeedData Data
        {
            get
            {
                return data;
            }
        }

        public byte IrCmd
        {
            get
            {
                return irCmd;
            }
            set
            {
                SetProperty(ref irCmd, value); // IrCmd must be SET here before raising event OnPropertyChanged!!
            }
        }       

        public bool Rotating
        {
            get
            {
                return rotating;
            }
            set
            {
                // Passes StatusText as the property name, so the status text refreshes whenever
                // the rotating flag is set.
                SetProperty(ref rotating, value, "StatusText");
            }
        }


        public String SpeedUnitText
        {
            // Maps the unit code decoded from Status bits 6-7: 1 is km/h, 2 is mph, 3 is m/s, and
            // 0 falls back to km/h.
            get
            {
                switch (SpeedUnit)
                {
                    case 1:
                        {
                            return "km/h";
                        }
                    case 2:
                        {
                            return "mph";
                        }
                    case 3:
                        {
                            return "m/s";
                        }
                    default:
                        {
                            return "km/h";
                        }
                }
            }
        }

        public byte Status
        {
            get
            {
                return status;
            }
            set
            {
                // Bit 0 is the rotating flag; for example Status 0x81 sets Rotating, and
                // ExtractData derives SpeedUnit 2 from the same byte, shown as mph.
                status = value;
                Rotating = (status & 1) > 0;
            }
        }

        public string StatusText
        {
            get
            {
                return GetStatusText();
            }
        }
        public SpeedTestDataCollection DataList { get; } = new SpeedTestDataCollection();

        private byte IrCount
        {
            get
            {
                return irCount;
            }
            set
            {
                SetIrCount(value);
            }
        }
        private byte SpeedUnit
        {
            get
            {
                return speedUnit;
            }
            set
            {
                SetProperty(ref speedUnit, value, "SpeedUnitText");
            }
        }

        private SpeedData data = new SpeedData(1);
        private bool FFirst = true;
        private int testCount = 1;
        private IComponentContext componentContext;

        public Braketest.BrakeSystemIdentifier BrakeSystem;

        /// <summary>
        /// The base constructor has already assigned communication; a CommSpeedometerX05 on the
        /// selected tester's Bluetooth connection is built only when none was passed.
        /// </summary>
        public SpeedTest(CommunicationBase communication, ICommunicationHost communicationHost = null) : base(communication, communicationHost)
        {
            dataService = ServiceLocator.Current.GetInstance<IDataService>();
            data = new SpeedData(1);
            TypeID = TestType.Speed;

            if (communication == null)
                this.Communication = new CommSpeedometerX05(SelectedBluetoothTesterConnection);
        }

        #region Methods

        /// <summary>
        /// When the data service has no stored targets, inserts defaultTargetRowCount new default
        /// targets with one row each, so DataList has at least one row afterwards.
        /// </summary>
        public async Task PrepareTargets()
        {            
            if (!await LoadTargets())
            {                
                for (int i = 0; i<defaultTargetRowCount; i++)
                {
                    SpeedData tempData = new SpeedData(i+1);                    
                    await dataService.InsertAsync(tempData.TargetObj);
                    DataList.Add(tempData); // Target data in a row
                }
            }           
        }

        public int TargetRowCount
        {
            get
            {
                return DataList.Count;
            }
        }


        /// <summary>
        /// The inner task is unwrapped, so this await waits until the lambda has finished and
        /// result has been set.
        /// </summary>
        public override async Task<bool> Start()
        {
            bool result = false;
            await Task.Factory.StartNew(async () =>
           {
               // Stopping first removes any earlier ReceiveData subscription, so repeated Start
               // calls don't attach the handler twice.
               await Stop();
               Communication.SetNewConnection(SelectedBluetoothTesterConnection);
               this.Communication.OnData += ReceiveData;
               result = await base.Start();
           }).Unwrap();
            // Runs after the connection has started, so Data is reset and DataList is rebuilt from
            // stored targets for the new test.
            Clear();
            await PrepareTargets();
            return result;
        }

        private async Task RequestData()
        {
            data.Distance = data.Distance + 0.5f;
            data.Speed = data.Speed + 0.5f;
        }

        /// <summary>
        /// Removes the current row when it has no distance. Returns true when at least one row
        /// remains counted.
        /// </summary>
        public bool ContainsData()
        {
            // Looks at the current row, which must exist (testCount between 1 and DataList.Count).
            // A row with Distance exactly 0 is removed: with three rows, testCount 3 and an empty
            // third row, two rows remain, testCount becomes 2 and the result is true.
            if (DataList[testCount - 1].Distance == 0)
            {
                DataList.RemoveAt(testCount - 1);
                testCount--;
            }

            return testCount > 0;
        }

        public bool ReceiveData(byte[] data)
        {
            // The command byte returned by ExtractData is discarded here.
            ExtractData(data);
            return true;
        }

        public async Task<SpeedData> LoadNextTarget()
        {
            // Moves to the next 1-based row and copies its stored target into Data; DataList must
            // already contain that row or the indexer throws.
            testCount++;
            await LoadTarget();
            return DataList[testCount - 1];
        }

        public async Task LoadPreviousTarget()
        {
            // Stays on the first row when already there.
            if (testCount > 1)
            {
                testCount--;
                await LoadTarget();                    
            }            
        }

        public byte ExtractData(byte[] data)
        {
            // Byte 2 selects the packet type: 1 is realtime data and 10 is a second layout handled
            // below. Any other type returns 0 without changing anything.
            if (data[2] == 1)  // Type=1 : Realtime Data
            {
                Data.Station = data[0];
                Data.Lastseq = data[1];
                byte cmd = 0;
                float tmpSpeed = 0;

                if (data[2] == 1 || data[1] == 10)  // Type=1 : Realtime Data
                {
                    Status = data[3];
                    IrCount = data[4];

                    // Reverses bytes 5 to 26 of the caller's buffer in place. This turns around
                    // both the byte order within each multi-byte field and the order of the
                    // fields, so the offsets below count from the far end. The packet must be at
                    // least 27 bytes long.
                    Array.Reverse(data, 5, 22);

                    Data.TimeStamp = BitConverter.ToUInt32(data, 23);
                    tmpSpeed = BitConverter.ToUInt16(data, 21);
                    float diff_dist = BitConverter.ToSingle(data, 17);
                    Data.Distance = diff_dist;
                    Data.Acc = BitConverter.ToUInt16(data, 15);
                    Data.SwVersion = BitConverter.ToUInt16(data, 13);
                    Data.MinSpeed = BitConverter.ToUInt16(data, 11);
                    Data.MaxSpeed = BitConverter.ToUInt16(data, 9);
                    Data.AverageSpeed = BitConverter.ToUInt16(data, 7);
                    Data.TotalPulseCounter = BitConverter.ToUInt16(data, 5);

                    // A raw speed of 10000 is shown as 0; other values are tenths, so raw 523
                    // becomes 52.3. MinSpeed and MaxSpeed below use integer division, so 523
                    // becomes 52.
                    if (tmpSpeed == 10000)    // type 1
                        Data.Speed = 0;

                    else
                        Data.Speed = tmpSpeed / 10;

                    Data.MinSpeed = (ushort)(Data.MinSpeed / 10);
                    Data.MaxSpeed = (ushort)(Data.MaxSpeed / 10);

                    // Bits 1 and 2 flag locked speed and locked distance; bits 6-7 give the unit
                    // code.
                    Data.SpeedLocked = (Status & 2) > 0;
                    Data.DistanceLocked = (Status & 4) > 0;
                    SpeedUnit = Convert.ToByte((Status & 0xC0) >> 6);


                    // The first realtime packet after construction or ClearSpeed returns 0 even
                    // when IrCmd is set; later packets return IrCmd.
                    if (!FFirst)
                        cmd = IrCmd;
                    FFirst = false;
                }
                return cmd;
            }

            if (data[2] == 10)
            {
                // In this layout, a zero UInt16 at offset 12 (read after reversing bytes 12 to 17)
                // gates speed and distance. These are taken as whole numbers, without the tenths
                // scaling used for type 1.
                Array.Reverse(data, 12, 6);
                if (BitConverter.ToUInt16(data, 12) == 0)
                {
                    Data.Speed = BitConverter.ToUInt16(data, 14);
                    Data.Distance = BitConverter.ToUInt16(data, 16);
                }
            }
            return 0;
        }

        public async Task Save()
        {            
            // ContainsData may remove an empty current row first; nothing is sent when no row
            // remains.
            if (ContainsData())
                await CommunicationHost.SendSpeedLog(DataList.ToList<SpeedData>(), this.StartTime);            
        }

        public void ClearLast()
        {
            // Searches from the last row back for one with a positive Distance, clears its
            // measured values and makes it the current row. Rows after it are left alone, and
            // nothing changes when no row has a distance.
            for (int i = DataList.Count - 1; i >= 0; i--)
            {
                if (DataList[i].Distance > 0)
                {
                    DataList[i].Clear();
                    testCount = i + 1;
                    LoadTarget();                                       
                    break;
                }
            }
        }



        private async Task ClearSpeed()
        {
            Clear();
            foreach (SpeedData list in DataList)
            {
                list.Clear();
            }
            // Returns to the first row and re-arms FFirst, so the next realtime packet returns no
            // IR command.
            testCount = 1;
            await LoadTarget();
            FFirst = true;
        }

        private void Clear()
        {
            data.Clear();
            DataList.Clear();
        }

        private void SetIrCmd(byte value)
        {
            SetProperty(ref irCmd, value, "SetIrCmd");
        }

        private string GetStatusText()
        {
            // FCConnected is checked first, so a disconnected device shows Not connected whatever
            // the rotating flag says.
            if (Communication.FCConnected)
            {
                if (Rotating)
                    return "Running..";
                else
                    return "Not running..";
            }
            else
                return "Not connected";
        }


        private void SetIrCount(byte value)
        {
            // A new IR count from the device yields a command from Status bits 4-5 (Status 0x30
            // gives 3), while a repeated count clears IrCmd to 0. ExtractData sets Status before
            // IrCount, so both come from the same packet.
            if (value != irCount)
            {
                irCount = value;
                IrCmd = Convert.ToByte((Status & 0x30) >> 4);
            }
            else
                IrCmd = 0;
        }

        private async Task LoadTarget()
        {
            // Targets are looked up by the 1-based testCount; a missing target leaves Data's
            // targets as they were.
            Target target = await dataService.GetTargetSpeedAsync(testCount);
            if (target != null)
            {
                Data.TargetDistance = target.Distance;
                Data.TargetSpeed = target.Speed;
            }
        }

        private async Task <bool> LoadTargets()
        {
            // Clears first, so DataList is empty when false is returned; each row shares the
            // Target object returned by the service.
            DataList.Clear();
            IEnumerable<Target> targets = await dataService.GetTargetsSpeedsAsync();
            if ((targets != null) && (targets.Count() > 0))
            {
                for (int i = 0; i < targets.Count(); i++)
                {
                    DataList.Add(new SpeedData(targets.ElementAt(i)));
                }                
                return true;
            }
            return false;
        }

        public override async Task Stop()
        {
            await base.Stop();
            // Removing the handler keeps packets from reaching ExtractData after the test stops.
            this.Communication.OnData -= ReceiveData;
            await ClearSpeed();
        }

        protected override void ConnectionStatusChanged(CommunicationBase sender, bool? connected)
        {
            // StatusText depends on FCConnected, so each connection change raises it.
            OnPropertyChanged("StatusText");
        }

        #endregion Methods
    }
}

using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.HeadlightTest
{
    /// <summary>
    /// The headlight test shared by all its steps (spec, angle, intensity, result): one record per
    /// lamp and side, filled by the tester driver that HeadlightTestHelper picks, then stored and
    /// sent to the station as a headlight log.
    /// </summary>
    public class HeadlightViewModel : TestViewModel, IHeadlightViewModel, IHeadlightAngleViewModel,
        IHeadlightIntensityViewModel, IHeadlightSpecViewModel, IHeadlightResultViewModel
    {
        private readonly IDataService dataService;
        private readonly ICommunicationHost communicationHost;

        /// <summary>
        /// Records a tester has written to since the last Clear or save; only these are stored and
        /// sent, so a lamp that was not measured is left out.
        /// </summary>
        private readonly HashSet<LightRecord> measured = new HashSet<LightRecord>();
        private readonly object measuredLock = new object();
        private bool clearing;

        private bool isHeightVisible;
        private bool isHalogenFog;
        private bool isHalogenHigh;
        private bool isHalogenLow;
        private bool isHalogenSecondHigh;
        private int selectedIndexHeightFog;
        private int selectedIndexHeightHigh;
        private int selectedIndexHeightLow;
        private int selectedIndexHeightSecondHigh;

        public HeadlightViewModel(IDataService dataService, ISettingsMenuHandler settingsMenuHandler, ICommunicationHost communicationHost)
            : base(settingsMenuHandler)
        {
            this.dataService = dataService;
            this.communicationHost = communicationHost;

            // The codes are the ones CommHeadlight gives its light table (0x01 to 0x08), so its
            // own assignment of TypeOfLight changes nothing and is not taken for a measurement.
            HighBeamLeft = NewRecord(0x01);
            HighBeamRight = NewRecord(0x02);
            LowBeamLeft = NewRecord(0x03);
            LowBeamRight = NewRecord(0x04);
            FogLeft = NewRecord(0x05);
            FogRight = NewRecord(0x06);
            SecondHighLeft = NewRecord(0x07);
            SecondHighRight = NewRecord(0x08);

            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            SaveAndExitCommand = new RelayCommand(ExecuteSaveAndExitCommand);
        }

        /// <summary>
        /// The steps give their own titles; the test as a whole is the headlight test.
        /// </summary>
        protected override string GetPageTitle()
        {
            return "_HeadlightTest";
        }

        #region Texts
        public string AngleText => Translate("_Angle");
        public string CancelText => Translate("_Cancel");
        public string FailText => Translate("_Fail");
        public string FogBeamText => Translate("_FogBeam");
        public string HeightText => Translate("_Height");
        public string HighBeamText => Translate("_HighBeam");
        public string IntensityText => Translate("_Intensity");
        public string LeftText => Translate("_Left");
        public string LowBeamText => Translate("_LowBeam");
        public string OrdinaryHalogen => Translate("_OrdinaryHalogen");
        public string PassText => Translate("_Pass");
        public string ResultText => Translate("_Result");
        public string RightText => Translate("_Right");
        public string SaveText => Translate("_Save");
        public string SecondaryBeamText => Translate("_SecondaryBeam");
        #endregion

        public ICommand CancelCommand { get; }
        public ICommand SaveAndExitCommand { get; }

        /// <summary>
        /// True once a tester has written a value that is not yet saved or cleared.
        /// </summary>
        public bool HasChanges => IsChanged;

        #region Records
        /// <summary>
        /// The records are made once and never replaced: the tester drivers keep references to
        /// them from their constructors.
        /// </summary>
        public LightRecord LowBeamLeft { get; }
        public LightRecord LowBeamRight { get; }
        public LightRecord HighBeamRight { get; }
        public LightRecord HighBeamLeft { get; }
        public LightRecord FogLeft { get; }
        public LightRecord FogRight { get; }
        public LightRecord SecondHighLeft { get; }
        public LightRecord SecondHighRight { get; }

        private IEnumerable<LightRecord> Records => new[]
        {
            HighBeamLeft, HighBeamRight, LowBeamLeft, LowBeamRight, FogLeft, FogRight, SecondHighLeft, SecondHighRight
        };
        #endregion

        #region Lamp settings
        public bool IsHeightVisible
        {
            get => isHeightVisible;
            set => SetProperty(ref isHeightVisible, value);
        }

        public bool IsHalogenFog
        {
            get => isHalogenFog;
            set => SetProperty(ref isHalogenFog, value);
        }

        public bool IsHalogenHigh
        {
            get => isHalogenHigh;
            set => SetProperty(ref isHalogenHigh, value);
        }

        public bool IsHalogenLow
        {
            get => isHalogenLow;
            set => SetProperty(ref isHalogenLow, value);
        }

        public bool IsHalogenSecondHigh
        {
            get => isHalogenSecondHigh;
            set => SetProperty(ref isHalogenSecondHigh, value);
        }

        public int SelectedIndexHeightFog
        {
            get => selectedIndexHeightFog;
            set => SetProperty(ref selectedIndexHeightFog, value);
        }

        public int SelectedIndexHeightHigh
        {
            get => selectedIndexHeightHigh;
            set => SetProperty(ref selectedIndexHeightHigh, value);
        }

        public int SelectedIndexHeightLow
        {
            get => selectedIndexHeightLow;
            set => SetProperty(ref selectedIndexHeightLow, value);
        }

        public int SelectedIndexHeightSecondHigh
        {
            get => selectedIndexHeightSecondHigh;
            set => SetProperty(ref selectedIndexHeightSecondHigh, value);
        }
        #endregion

        #region Test
        /// <summary>
        /// Puts a new HeadlightTestHelper in the current slot, which picks the driver from the
        /// slot's tester (or the station relay when there is none), and starts it.
        /// </summary>
        public override async Task StartTest()
        {
            Clear();
            HeadlightTestHelper.PrepareHeadlightTest(communicationHost);
            var test = CoreControl.appControl.CurrentTestSlot.Test;
            if (test != null)
            {
                await test.Start();
            }
        }

        public async Task StopTest()
        {
            if (CoreControl.appControl?.CurrentTestSlot?.Test is HeadlightTestHelper test)
            {
                await test.Stop();
            }
        }

        /// <summary>
        /// Empties every record in place; the lamp codes stay, since the drivers look the records
        /// up by them.
        /// </summary>
        public void Clear()
        {
            clearing = true;
            try
            {
                foreach (var record in Records)
                {
                    record.TestGUID = null;
                    record.BulbType = 0;
                    record.HeightGroup = 0;
                    record.Evaluation = 0;
                    record.Intensity = 0;
                    record.IntensityHot = 0;
                    record.Glare = 0;
                    record.Height = 0;
                    record.PitchAngle = 0;
                    record.RollAngle = 0;
                    record.YawAngle = 0;
                    record.PreAimX = 0;
                    record.PreAimY = 0;
                    record.AfterAimX = 0;
                    record.AfterAimY = 0;
                    record.BreakPointX = 0;
                    record.BreakPointY = 0;
                    record.ShadowZoneIntensity = 0;
                }
                lock (measuredLock)
                {
                    measured.Clear();
                }
            }
            finally
            {
                clearing = false;
            }
            SetChanged(false);
        }

        /// <summary>
        /// Stores the measured records under the current test and sends them to the station as a
        /// headlight log.
        /// </summary>
        public async Task SaveHeadlightTest()
        {
            var testGuid = CoreControl.appControl.CurrentTest?.GUID;
            foreach (var record in MeasuredRecords())
            {
                record.TestGUID = testGuid;
                await dataService.AddLightRecordAsync(record);
            }

            var data = await PrepareForSending();
            var udp = CoreControl.appControl.UDP;
            if (udp != null)
            {
                await udp.Send(1, CommSend.HeadLightLog, data, true);
            }
            SetChanged(false);
        }

        /// <summary>
        /// The header is the one the other test results carry: test GUID, user GUID, tester name
        /// padded to GUID length, then start, end and elapsed time as Delphi times. Then one char 1
        /// or 0 for an automatic (tester) or manual reading, the record count as a 4-byte int, and
        /// each measured record in the order LightRecord.Load reads a headlight log: type of light,
        /// bulb type and height group as one byte each, evaluation as a two-byte big-endian int,
        /// then the fourteen values as 8-byte doubles.
        /// </summary>
        public Task<string> PrepareForSending()
        {
            var start = CoreControl.appControl.CurrentTestSlot?.Test?.StartTime ?? DateTime.Now;
            var now = DateTime.Now;
            var sb = new StringBuilder();
            sb.Append(CoreControl.appControl.CurrentTest?.GUID);
            sb.Append(MyVar.UserGuid);
            sb.Append((MyVar.CurrentBTname ?? string.Empty).PadRight(MyVar.EmptyGuid.Length));
            sb.Append(StringLib.ConvertToDelphiTime(start));
            sb.Append(StringLib.ConvertToDelphiTime(now));
            sb.Append(StringLib.ConvertToDelphiTime(now.Subtract(start)));
            sb.Append((char)(MyVar.DoneManuelAuto.Light ? 1 : 0));

            var records = MeasuredRecords();
            sb.Append(BitConverter.GetBytes(records.Count).ByteArrayToString());
            foreach (var record in records)
            {
                sb.Append((char)(byte)record.TypeOfLight);
                sb.Append((char)record.BulbType);
                sb.Append((char)record.HeightGroup);
                sb.Append(StringLib.ReturnTwoByte(record.Evaluation));
                foreach (var value in new[]
                {
                    record.Intensity, record.IntensityHot, record.Glare, record.Height, record.PitchAngle,
                    record.RollAngle, record.YawAngle, record.PreAimX, record.PreAimY, record.AfterAimX,
                    record.AfterAimY, record.BreakPointX, record.BreakPointY, record.ShadowZoneIntensity
                })
                {
                    sb.Append(BitConverter.GetBytes(value).ByteArrayToString());
                }
            }
            return Task.FromResult(sb.ToString());
        }
        #endregion

        #region Private
        private LightRecord NewRecord(byte typeOfLight)
        {
            var record = new LightRecord { TypeOfLight = typeOfLight };
            record.PropertyChanged += RecordChanged;
            return record;
        }

        private void RecordChanged(object sender, PropertyChangedEventArgs e)
        {
            if (clearing || e.PropertyName == nameof(LightRecord.TypeOfLight))
                return;

            lock (measuredLock)
            {
                measured.Add((LightRecord)sender);
            }
            SetChanged(true);
        }

        private List<LightRecord> MeasuredRecords()
        {
            lock (measuredLock)
            {
                return Records.Where(measured.Contains).OrderBy(r => r.TypeOfLight).ToList();
            }
        }

        private void SetChanged(bool changed)
        {
            if (IsChanged != changed)
            {
                IsChanged = changed;
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        private async void ExecuteCancelCommand()
        {
            await StopTest();
            Clear();
            if (CloseAction != null)
                await CloseAction();
        }

        /// <summary>
        /// Saves before the tester is stopped, so the records are sent while the test is still the
        /// current one.
        /// </summary>
        private async void ExecuteSaveAndExitCommand()
        {
            await SaveHeadlightTest();
            await StopTest();
            Clear();
            if (CloseAction != null)
                await CloseAction();
        }
        #endregion
    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One acceleration of the smoke (opacity) test: the final K value and opacity, the rpm range,
    /// the acceleration time and the oil temperature; KLive and OpacityLive follow the meter while
    /// it measures and are not stored. A change of a result value marks the row as changed until
    /// AcceptChanges. RowIndex numbers the rows of a test from 1.
    /// </summary>
    public class SmokeItem : INotifyPropertyChanged
    {
        private double kValue;
        private double opacity;
        private double oilTemperature;
        private int rpmMin;
        private int rpmMax;
        private double accTime;
        private bool finalKValueReceived;
        private double kLive;
        private double opacityLive;
        private int rowIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public string TestGUID { get; set; }

        public int RowIndex { get => rowIndex; set => Set(ref rowIndex, value, false); }

        public double KValue { get => kValue; set => Set(ref kValue, value, true); }

        public double Opacity { get => opacity; set => Set(ref opacity, value, true); }

        public double OilTemperature { get => oilTemperature; set => Set(ref oilTemperature, value, true); }

        public int RpmMin { get => rpmMin; set => Set(ref rpmMin, value, true); }

        public int RpmMax { get => rpmMax; set => Set(ref rpmMax, value, true); }

        public double AccTime { get => accTime; set => Set(ref accTime, value, true); }

        /// <summary>
        /// Set when the meter has sent the final K value of this acceleration.
        /// </summary>
        public bool FinalKValueReceived { get => finalKValueReceived; set => Set(ref finalKValueReceived, value, false); }

        [Ignore]
        public double KLive { get => kLive; set => Set(ref kLive, value, false); }

        [Ignore]
        public double OpacityLive { get => opacityLive; set => Set(ref opacityLive, value, false); }

        [Ignore]
        public bool IsChanged { get; set; }

        public void AcceptChanges()
        {
            IsChanged = false;
        }

        /// <summary>
        /// Resets the measured values for a new measurement; the test GUID and row number stay.
        /// </summary>
        public void Clear()
        {
            KValue = 0;
            Opacity = 0;
            OilTemperature = 0;
            RpmMin = 0;
            RpmMax = 0;
            AccTime = 0;
            FinalKValueReceived = false;
            KLive = 0;
            OpacityLive = 0;
        }

        /// <summary>
        /// Starts the next acceleration from the previous one: the same test, oil temperature and
        /// idle rpm; the results of the acceleration itself start empty.
        /// </summary>
        public void InitializeWith(SmokeItem previous)
        {
            TestGUID = previous.TestGUID;
            OilTemperature = previous.OilTemperature;
            RpmMin = previous.RpmMin;
        }

        private void Set<T>(ref T field, T value, bool isResult, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                if (isResult)
                {
                    IsChanged = true;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

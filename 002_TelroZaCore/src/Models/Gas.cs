/*
 * Gas keeps each test reading as text, and every reading setter goes through SetReading.
 * SetReading stores the value only when it differs, sets IsChanged and raises PropertyChanged with
 * the property's name. AcceptChanges only lowers IsChanged, so the flag reports any change made
 * since the last call.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The gas (emission) result of a test: the readings at idle and at raised speed, as text. One
    /// row per test GUID and TESTID (1 petrol, 3 LPG), so saving again replaces it. A reading that
    /// changes marks the row as changed until AcceptChanges.
    /// </summary>
    [Table("TEMPGAS")]
    public class Gas : INotifyPropertyChanged
    {
        private string idleCO;
        private string idleCO2;
        private string idleHC;
        private string idleLambda;
        private string idleNOX;
        private string idleO2;
        private string idleSpeed;
        private string incrCO;
        private string incrCO2;
        private string incrHC;
        private string incrLambda;
        private string incrNOX;
        private string incrO2;
        private string incrSpeed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stored in a column named GUID; together with TESTID it forms the unique index GasOfTest,
        /// so the same GUID can have one row with TESTID 1 and another with TESTID 3, but not two
        /// rows with TESTID 1.
        /// </summary>
        [Column("GUID"), Indexed(Name = "GasOfTest", Order = 1, Unique = true)]
        public string TestGUID { get; set; }

        [Indexed(Name = "GasOfTest", Order = 2, Unique = true)]
        public int TESTID { get; set; }

        public string IdleCO { get => idleCO; set => SetReading(ref idleCO, value); }
        public string IdleCO2 { get => idleCO2; set => SetReading(ref idleCO2, value); }
        public string IdleHC { get => idleHC; set => SetReading(ref idleHC, value); }
        public string IdleLambda { get => idleLambda; set => SetReading(ref idleLambda, value); }
        public string IdleNOX { get => idleNOX; set => SetReading(ref idleNOX, value); }
        public string IdleO2 { get => idleO2; set => SetReading(ref idleO2, value); }
        public string IdleSpeed { get => idleSpeed; set => SetReading(ref idleSpeed, value); }
        public string IncrCO { get => incrCO; set => SetReading(ref incrCO, value); }
        public string IncrCO2 { get => incrCO2; set => SetReading(ref incrCO2, value); }
        public string IncrHC { get => incrHC; set => SetReading(ref incrHC, value); }
        public string IncrLambda { get => incrLambda; set => SetReading(ref incrLambda, value); }
        public string IncrNOX { get => incrNOX; set => SetReading(ref incrNOX, value); }
        public string IncrO2 { get => incrO2; set => SetReading(ref incrO2, value); }
        public string IncrSpeed { get => incrSpeed; set => SetReading(ref incrSpeed, value); }

        /// <summary>
        /// Kept out of the table, so the flag exists only on the object in memory.
        /// </summary>
        [Ignore]
        public bool IsChanged { get; set; }

        public void AcceptChanges()
        {
            // The readings stay as they are and no PropertyChanged is raised.
            IsChanged = false;
        }

        /// <summary>
        /// Empties every reading, as a new row has them.
        /// </summary>
        public void Clear()
        {
            // Clear goes through the setters, so it raises one notification for each reading that
            // was not already null and then marks the row changed; on a row that is already empty,
            // nothing is raised and IsChanged keeps its value.
            IdleCO = null;
            IdleCO2 = null;
            IdleHC = null;
            IdleLambda = null;
            IdleNOX = null;
            IdleO2 = null;
            IdleSpeed = null;
            IncrCO = null;
            IncrCO2 = null;
            IncrHC = null;
            IncrLambda = null;
            IncrNOX = null;
            IncrO2 = null;
            IncrSpeed = null;
        }

        private void SetReading(ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            // The strings are compared by value, so null and "" differ, and setting "1.2" again on
            // a reading that holds "1.2" changes nothing.
            if (field != value)
            {
                field = value;
                IsChanged = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

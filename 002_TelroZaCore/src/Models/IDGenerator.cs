using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The single stored counter that hands out row IDs; the caller stores the row after each Inc.
    /// </summary>
    public class IDGenerator
    {
        [PrimaryKey]
        public int ID { get; set; }

        public int LastID { get; set; }

        /// <summary>
        /// Counts up and returns the new value, so the first ID is 1.
        /// </summary>
        public int Inc()
        {
            LastID++;
            return LastID;
        }
    }
}

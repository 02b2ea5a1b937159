using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A fault level that can be chosen for a fault in the visual database; SYMBOL is its
    /// FaultLevel.
    /// </summary>
    [Table("FAULTS")]
    public class FAULTS
    {
        [PrimaryKey]
        public int FAULTSID { get; set; }

        public int SYMBOL { get; set; }
    }
}

using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// Table of the visual database that is created and emptied with the others; no code reads its
    /// rows. A table needs a column, so it has its key.
    /// </summary>
    [Table("FAULTITEMS")]
    public class FaultItems
    {
        [PrimaryKey]
        public int FAULTITEMID { get; set; }
    }
}

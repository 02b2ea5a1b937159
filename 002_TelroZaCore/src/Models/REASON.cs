using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A reason that can be given for a fault in the visual database. IsSelected marks the chosen
    /// reason on screen and is not stored.
    /// </summary>
    [Table("REASON")]
    public class REASON
    {
        [PrimaryKey]
        public int UNIQUEID { get; set; }

        [Ignore]
        public bool IsSelected { get; set; }
    }
}

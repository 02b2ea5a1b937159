using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// Table of the log database that is created with the others; no code reads or writes its rows.
    /// A table needs a column, so it has its key.
    /// </summary>
    public class ApplicationLog
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
    }
}

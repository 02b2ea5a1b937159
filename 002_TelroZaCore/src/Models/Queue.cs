using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// Table of the TelroZa database that is created with the others; no code reads or writes its
    /// rows. A table needs a column, so it has its key.
    /// </summary>
    public class Queue
    {
        [PrimaryKey]
        public string GUID { get; set; }
    }
}

using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The single row that holds the version a database was built for. The key is always the same,
    /// so writing the row again replaces it.
    /// </summary>
    public class DatabaseInfo
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string Version { get; set; }
    }
}

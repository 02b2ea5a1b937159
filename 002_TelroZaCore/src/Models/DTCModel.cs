using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A diagnostic trouble code of the OBD database: the code (e.g. "P0301"), its description and
    /// whether it concerns the eCall system.
    /// </summary>
    public class DTCModel
    {
        [PrimaryKey]
        public string Code { get; set; }

        public string Name { get; set; }

        public bool ECall { get; set; }
    }
}

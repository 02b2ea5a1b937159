using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The noise test row of a test.
    /// </summary>
    public class Noise
    {
        [PrimaryKey]
        public string TestGUID { get; set; }
    }
}

using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A test template of the visual database: its groups, its items and the items of its guide,
    /// each an id list in the StringLib list format. Products name templates by TESTSKABELONID.
    /// </summary>
    [Table("TESTTEMPLATE")]
    public class TestTemplate
    {
        [PrimaryKey]
        public string TESTSKABELONID { get; set; }

        public string DESCRIPTION { get; set; }

        public int PLACE { get; set; }

        public string TESTGROUPS { get; set; }

        public string TESTITEMS { get; set; }

        public string GUIDEDTESTITEMS { get; set; }
    }
}

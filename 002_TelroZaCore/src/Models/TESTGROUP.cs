using SQLite;
using TelroZa.Core.VisualInspection;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A group (category) of test items in the visual database; EXISTSINGROUP is its parent group.
    /// </summary>
    [Table("TESTGROUP")]
    public class TESTGROUP : VisualInspectionTableEx2, IIDTable
    {
        [PrimaryKey]
        public int GROUPID { get; set; }

        [Ignore]
        public int ID => GROUPID;
    }
}

using SQLite;
using TelroZa.Core.VisualInspection;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A test item (check point) of the visual database. The list columns (CLASSGROUP, FAULTS,
    /// REASON, WHEREONVEHICLE, FIELDTYPES, CHOICE) are id lists in the StringLib list format;
    /// EXISTSINGROUP is the TESTGROUP the item belongs to.
    /// </summary>
    [Table("TESTITEM")]
    public class TESTITEM : VisualInspectionTableEx2, IIDTable
    {
        [PrimaryKey]
        public int ITEMID { get; set; }

        public string CODE { get; set; }

        public string WHEREONVEHICLE { get; set; }

        public string REASON { get; set; }

        public string CHOICE { get; set; }

        public string FAULTS { get; set; }

        public string FIELDTYPES { get; set; }

        public int ITEMTYPE { get; set; }

        public int PREDEFINEDFIELDID { get; set; }

        public int TESTMEASUREMENT { get; set; }

        [Ignore]
        public int ID => ITEMID;
    }
}

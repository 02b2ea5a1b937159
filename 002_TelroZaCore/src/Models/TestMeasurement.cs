using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The measurement a test item asks for with a fault: what it is, its unit and the kind of
    /// field it is typed into (a TelroZa.Core.FieldType value).
    /// </summary>
    [Table("TESTMEASUREMENT")]
    public class TestMeasurement
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string Description { get; set; }

        public string UnitName { get; set; }

        public int FieldType { get; set; }
    }
}

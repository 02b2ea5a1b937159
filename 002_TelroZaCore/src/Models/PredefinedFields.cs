using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A predefined vehicle field of the visual database: its id and the data type of its value.
    /// The queue keys these by id + 1000.
    /// </summary>
    [Table("PREDEFINEDVEHICLEFIELDS")]
    public class PredefinedVehicleFields
    {
        [PrimaryKey]
        public int PREDEFINEDFIELDID { get; set; }

        public string DATATYPE { get; set; }
    }

    /// <summary>
    /// A predefined customer field of the visual database (queue key: id + 2000).
    /// </summary>
    [Table("PREDEFINEDCUSTOMERFIELDS")]
    public class PredefinedCustomerFields
    {
        [PrimaryKey]
        public int PREDEFINEDFIELDID { get; set; }

        public string DATATYPE { get; set; }
    }

    /// <summary>
    /// A predefined test field of the visual database (queue key: id + 3000).
    /// </summary>
    [Table("PREDEFINEDTESTFIELDS")]
    public class PredefinedTestFields
    {
        [PrimaryKey]
        public int PREDEFINEDFIELDID { get; set; }

        public string DATATYPE { get; set; }
    }
}

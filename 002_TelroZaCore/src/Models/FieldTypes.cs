using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// Maps a field type id (FaultsID) to the kind of field (FaultType) in the visual database.
    /// </summary>
    [Table("FIELDTYPES")]
    public class FieldTypes
    {
        public int FaultsID { get; set; }

        public int FaultType { get; set; }
    }

    /// <summary>
    /// One choice of a drop-down field type: EXISTSINGROUP is the field type, FAULTITEMID the id
    /// the choice is sent as, CODE and DESCRIPTION what it stands for.
    /// </summary>
    [Table("FIELDTYPEITEMS")]
    public class FieldTypeItems
    {
        public int FAULTITEMID { get; set; }

        public int EXISTSINGROUP { get; set; }

        public string CODE { get; set; }

        public string DESCRIPTION { get; set; }

        public int PLACE { get; set; }
    }
}

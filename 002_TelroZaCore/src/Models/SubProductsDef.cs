using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A sub-product of the visual database; the station's sub-product status names them by GUID.
    /// </summary>
    [Table("SUBPRODUCTSDEF")]
    public class SubProductsDef
    {
        [PrimaryKey]
        public string GUIDSUBPRODUCT { get; set; }

        public string NAME { get; set; }
    }
}

using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A test lane of the station, received with the Lanes message. Lists show lanes by display
    /// order, then by code.
    /// </summary>
    public class Lane : ITransferable
    {
        [PrimaryKey]
        public string GUID { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int displayOrder { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public void Load(FieldValueExtractor oExtractor)
        {
            // Record layout, in stream order: GUID, code and name as strings with a one-byte
            // length, then the display order as a two-byte integer.
            GUID = oExtractor.ExtractString(false);
            Code = oExtractor.ExtractString(false);
            Name = oExtractor.ExtractString(false);
            displayOrder = oExtractor.ExtractInt(2);
        }
    }
}

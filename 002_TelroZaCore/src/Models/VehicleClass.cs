using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A vehicle class of the station, received with the Classes message. New vehicles are created
    /// with the class ID as one byte.
    /// </summary>
    public class VehicleClass : ITransferable
    {
        [PrimaryKey]
        public int ID { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public void Load(FieldValueExtractor oExtractor)
        {
            // Record layout, in stream order: ID as a two-byte integer, then the name as a string
            // with a one-byte length.
            ID = oExtractor.ExtractInt(2);
            Name = oExtractor.ExtractString(false);
        }
    }
}

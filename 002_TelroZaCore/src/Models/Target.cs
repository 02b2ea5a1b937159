using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// One target of the speed test: a speed and a distance, numbered from 1. The number changes
    /// when rows are inserted or deleted before it, so the row has its own key.
    /// </summary>
    public class Target : ITransferable
    {
        public Target()
        {
        }

        public Target(int no)
        {
            No = no;
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int No { get; set; }

        public float Speed { get; set; }

        public float Distance { get; set; }

        public void Load(FieldValueExtractor oExtractor)
        {
            // Record layout, in stream order: number as a two-byte integer, then speed and distance
            // as 8-byte doubles.
            No = oExtractor.ExtractInt(2);
            Speed = oExtractor.ExtractFloat();
            Distance = oExtractor.ExtractFloat();
        }
    }
}

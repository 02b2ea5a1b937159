/*
 * A zone row in SQLite table ZONES, keyed by IP and shown by its name.
 */
namespace TelroZa.Core.Models
{
    using SQLite;
    using Services;

    [Table("ZONES")]
    public class Zone : ITransferable
    {
        [PrimaryKey]
        public string IP { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return string.Format("{0}", Name);
        }

        public void Load(FieldValueExtractor oExtractor)
        {
            // The extractor is read in sequence, so IP must come before Name.
            IP = oExtractor.ExtractString(false);
            Name = oExtractor.ExtractString(false);
        }
    }
}

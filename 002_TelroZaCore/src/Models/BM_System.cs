/*
 * Maps one row of the BM_SYSTEM SQLite table, keyed by GUIDREF, and can fill that row from a
 * FieldValueExtractor through Load; ToString shows GUIDREF and DATABASE_ID.
 */
using SQLite;

namespace TelroZa.Core.Models
{
    [Table("BM_SYSTEM")]
    public class BM_System
        : ITransferable
    {
        [PrimaryKey]
        public string GUIDREF { get; set; }
        public float GUIDREFTIME { get; set; }
        public string GUIDCHANGE { get; set; }
        public float GUIDCHANGETIME { get; set; }
        public string DATABASE_ID { get; set; }
        /// <summary>
        /// Ta endast med i BM (databasmodellen)
        /// </summary>
        public string PUBLISHED { get; set; }
        public override string ToString()
        {
            return string.Format("{0} {1}", GUIDREF, DATABASE_ID);
        }
		/// <summary>
		/// Fills five properties through a fixed sequence of extractor calls; PUBLISHED is never
		/// set here, so it keeps whatever value it already had.
		/// </summary>
		public void Load(FieldValueExtractor oExtractor)
		{
            GUIDREF = oExtractor.ExtractString(false);
            GUIDREFTIME = oExtractor.ExtractFloat();
            GUIDCHANGE = oExtractor.ExtractString(false);
            GUIDCHANGETIME = oExtractor.ExtractFloat();
            DATABASE_ID = oExtractor.ExtractString(false);
        }
    }
}

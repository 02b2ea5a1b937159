using SQLite;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// A product (kind of inspection) of the visual database. It names up to ten test templates
    /// (GUIDTESTSKABELON1 to 10); AllSTATIONS lists the GUIDs of the stations that offer it.
    /// </summary>
    [Table("PRODUCTSDEF")]
    public class ProductsDef
    {
        [PrimaryKey]
        public string GUIDPRODUCT { get; set; }

        /// <summary>
        /// "F" marks a product that is not the default.
        /// </summary>
        public string DEFAULTPRODUCT { get; set; }

        public string AllSTATIONS { get; set; }

        public string GUIDTESTSKABELON1 { get; set; }
        public string GUIDTESTSKABELON2 { get; set; }
        public string GUIDTESTSKABELON3 { get; set; }
        public string GUIDTESTSKABELON4 { get; set; }
        public string GUIDTESTSKABELON5 { get; set; }
        public string GUIDTESTSKABELON6 { get; set; }
        public string GUIDTESTSKABELON7 { get; set; }
        public string GUIDTESTSKABELON8 { get; set; }
        public string GUIDTESTSKABELON9 { get; set; }
        public string GUIDTESTSKABELON10 { get; set; }

        /// <summary>
        /// True when one of the ten template slots holds this template id; an empty id never
        /// matches.
        /// </summary>
        public bool ContainsTestTemplate(string testTemplateId)
        {
            if (string.IsNullOrEmpty(testTemplateId))
            {
                return false;
            }

            return testTemplateId == GUIDTESTSKABELON1 || testTemplateId == GUIDTESTSKABELON2 ||
                   testTemplateId == GUIDTESTSKABELON3 || testTemplateId == GUIDTESTSKABELON4 ||
                   testTemplateId == GUIDTESTSKABELON5 || testTemplateId == GUIDTESTSKABELON6 ||
                   testTemplateId == GUIDTESTSKABELON7 || testTemplateId == GUIDTESTSKABELON8 ||
                   testTemplateId == GUIDTESTSKABELON9 || testTemplateId == GUIDTESTSKABELON10;
        }
    }
}

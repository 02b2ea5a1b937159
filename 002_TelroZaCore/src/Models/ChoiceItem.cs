/*
 * Maps one row of the CHOICEITEM SQLite table, with CHOICEITEMID as its primary key.
 */
using SQLite;

namespace TelroZa.Core.Models
{
    [Table("CHOICEITEM")]
    public class ChoiceItem
    {
        [PrimaryKey]
        public int CHOICEITEMID { get; set; }
        public string DESCRIPTION { get; set; }
        public int EXISTSINGROUP { get; set; }
        public int PLACE { get; set; }
    }
}

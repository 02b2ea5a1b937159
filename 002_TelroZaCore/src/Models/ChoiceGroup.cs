/*
 * Maps one row of the CHOICEGROUP SQLite table, with CHOICEGROUPID as its primary key.
 */
using SQLite; 

namespace TelroZa.Core.Models
{
    [Table("CHOICEGROUP")]
    public class ChoiceGroup
    {
        [PrimaryKey]
        public int CHOICEGROUPID { get; set; }
        public string DESCRIPTION { get; set; }
        public int PLACE { get; set; }
        public string USEDBYCLASSGROUP { get; set; }
    }
}

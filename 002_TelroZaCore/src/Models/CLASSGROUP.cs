using SQLite;
using TelroZa.Core.VisualInspection;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The purpose of this table is to reperesent the group of Classes, 
    /// to track documentation data such as; scale reading, number of decimals,
    ///  number of checks, interval between checks, tolerances, conformative 
    ///  remarks and built-in questions. As well as choice groups.
    /// </summary>
    [Table("CLASSGROUP")]
    public class CLASSGROUP
        : VisualInspectionTableEx
    {
        [PrimaryKey]
        public int CLASSGROUPID { get; set; }
        /// <summary>
        /// Relation to VISCLASSES: Clases included in the class group.
        /// </summary>
        public string CLASSESINCLASSGROUP { get; set; }
        /// <summary>
        /// Sort key that orders by group first, then by place. Example: group 3, place 7 gives 307.
        /// It only stays ordered while PLACE is below 100; otherwise a place spills into the next
        /// group.
        /// </summary>
        public static int OrderBy(CLASSGROUP oClassGroup)
        {
            return oClassGroup.EXISTSINGROUP * 100 + oClassGroup.PLACE;
        }
        /// <summary>
        /// Looks up the ID in the CLASSESINCLASSGROUP string held by this row.
        /// </summary>
        public override bool ClassGroupIDExist(int ClassGroupID)
        {
            return ClassGroupIDExist(CLASSESINCLASSGROUP, ClassGroupID);
        }
    }
}

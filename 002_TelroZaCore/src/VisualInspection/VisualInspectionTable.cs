/*
 * Row shapes with a description and place; the extended forms add a group link and a check for
 * whether an ID is present in a class-group list string.
 */
using SQLite;
using TelroZa.Core.Helpers;

namespace TelroZa.Core.VisualInspection
{
    public class VisualInspectionTable
    {
        public string DESCRIPTION { get; set; }
        public int PLACE { get; set; }
    }

    public abstract class VisualInspectionTableEx : VisualInspectionTable
    {
        public int EXISTSINGROUP { get; set; }
        public abstract bool ClassGroupIDExist(int ClassGroupID);
        /// <summary>
        /// Reads the converted string as a StringLib list, with index 0 giving the entry count and
        /// indexes 1 to count giving entries; an empty string returns false without any search.
        /// </summary>
        protected bool ClassGroupIDExist(string classGroupList, int classGroupID)
        {
            classGroupList = StringLib.StringConvert(classGroupList);
            bool result = false;
            if (classGroupList == "") return result;

            var count = StringLib.StringSearch(classGroupList, 0);

            for (int i = 1; i <= count; i++)
            {
                if (StringLib.StringSearch(classGroupList, i) == classGroupID)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
    }

    public class VisualInspectionTableEx2 : VisualInspectionTableEx {

        public string CLASSGROUP { get; set; }

        public override bool ClassGroupIDExist(int ClassGroupID)
        {
            // Checks the given ID against this row's CLASSGROUP list.
            return ClassGroupIDExist(CLASSGROUP, ClassGroupID);
        }
    }
}

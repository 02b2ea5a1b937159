namespace TelroZa.Core
{
    public static class FieldTypeExtensions
    {
        /// <summary>
        /// The field types whose value is picked from a list: standard faults, drop-downs and
        /// editable drop-downs.
        /// </summary>
        public static bool IsDropDown(this FieldType fieldType)
        {
            return fieldType == FieldType.StandardFault
                || fieldType == FieldType.DropDown
                || fieldType == FieldType.DropDownEdit;
        }
    }
}

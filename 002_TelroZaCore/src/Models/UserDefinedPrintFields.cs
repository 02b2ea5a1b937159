using System.Collections.Generic;
using SQLite;
using TelroZa.Core.InspectionTest.Braketest;

namespace TelroZa.Core.Models
{
    /// <summary>
    /// The user defined fields of a print-out. Active prints the fields' own labels and values
    /// instead of the original text; Translate turns the Danish print-out into English.
    /// </summary>
    public class UserDefinedPrintFields : List<UserDefinedPrintReportField>
    {
        /// <summary>
        /// How many fields a print-out has; they are numbered from 1.
        /// </summary>
        public static int MaxFieldCount { get; set; } = 10;

        public bool Active { get; set; }

        public bool Translate { get; set; }
    }

    /// <summary>
    /// One user defined field of a print-out, stored per brake system and field number: the label
    /// and value the user set (DefaultLabel, DefaultValue) and whether it is printed. While a
    /// print-out is prepared, OrgLabel and OrgValue hold the text the tester sent at the field's
    /// place, and the text gets the placeholders [fN] (TemplateLabel) and [vN] (TemplateValue).
    /// </summary>
    public class UserDefinedPrintReportField
    {
        public UserDefinedPrintReportField()
        {
        }

        public UserDefinedPrintReportField(BrakeSystemIdentifier bs, int fieldNo)
        {
            BrakeSystem = bs;
            No = fieldNo;
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public BrakeSystemIdentifier BrakeSystem { get; set; }

        public int No { get; set; }

        public string DefaultLabel { get; set; }

        public string DefaultValue { get; set; }

        public bool IsVisible { get; set; } = true;

        [Ignore]
        public string OrgLabel { get; set; } = "";

        [Ignore]
        public string OrgValue { get; set; } = "";

        /// <summary>
        /// The label printed: the user's label, else the original one. Setting it sets the user's
        /// label.
        /// </summary>
        [Ignore]
        public string Label
        {
            get => string.IsNullOrEmpty(DefaultLabel) ? OrgLabel : DefaultLabel;
            set => DefaultLabel = value;
        }

        /// <summary>
        /// The value printed: the user's value, else the original one. Setting it sets the user's
        /// value.
        /// </summary>
        [Ignore]
        public string Value
        {
            get => string.IsNullOrEmpty(DefaultValue) ? OrgValue : DefaultValue;
            set => DefaultValue = value;
        }

        /// <summary>
        /// The label cut or padded to the width of the original label, so the columns after it
        /// keep their place. Example: original "Reg.no" and label "Registration" give "Regist".
        /// </summary>
        [Ignore]
        public string LabelTrunced
        {
            get
            {
                int width = OrgLabel.Length;
                return (Label ?? "").PadRight(width).Substring(0, width);
            }
        }

        [Ignore]
        public bool HasLabel => !string.IsNullOrEmpty(Label);

        [Ignore]
        public bool HasValue => !string.IsNullOrEmpty(OrgValue);

        [Ignore]
        public string TemplateLabel => "f" + No;

        [Ignore]
        public string TemplateValue => "v" + No;
    }
}

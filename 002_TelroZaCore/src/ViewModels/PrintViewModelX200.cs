/*
 * Applies the same field tokenizing to X200 brake-test printouts, where a colon separates each
 * label from its value and TextLineHasFields accepts only lines in section 1. PrepareFields makes
 * field 2n-1 from a line with one colon. From a line with two colons it makes fields 2n-1 and 2n,
 * splitting the middle text into the first value and the second label. It calls InsertField for
 * each field with a shared startPos. ReplaceLabel and ReplaceValue then put the edited or original
 * texts back in place of the tokens, and any line containing "<u>" starts a new section.
 */
using System.Threading.Tasks;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.Models;

namespace TelroZa.Core.ViewModels
{
    public class PrintViewModelX200 : PrintViewModelBrakeTest
    {
        /// <summary>
        /// Set to true on construction and again in Clear.
        /// </summary>
        private bool sectionTitleFound = true;

        public PrintViewModelX200(IDataService dataService, INavigationService navigationService, TSettings settings) :
            base(dataService, navigationService, settings)
        {
            RequestedBrakeSystem = TelroZa.Core.InspectionTest.Braketest.BrakeSystemIdentifier.X200;
        }

        /// <summary>
        /// Replaces the first occurrence, from startPos, of OrgLabel with [TemplateLabel]. It then
        /// replaces ":" plus OrgValue with the value token, using PadToSameSize in both steps. For
        /// the value step startPos is set to just before the next colon, and afterwards it advances
        /// by the token length, so the second field on a line is searched after the first.
        /// </summary>
        protected override void InsertField(UserDefinedPrintReportField field, ref string textLine, ref int startPos)
        {
            string replaceStr, targetStr, newStr;

            newStr = textLine;
            targetStr = field.OrgLabel;
            replaceStr = "f" + field.No.ToString();

            if (replaceStr != "")
            {
                replaceStr = "[" + field.TemplateLabel + "]";

                PadToSameSize(ref targetStr, ref replaceStr);
                newStr = ReplaceFirst(newStr, startPos, targetStr, replaceStr);
            }

            startPos = newStr.IndexOf(':', startPos) - 1;
            targetStr = ":" + field.OrgValue;
            replaceStr = valuePrefix + field.TemplateValue + "]";

            // The value token is padded only when more text than the token remains from startPos.
            if ((newStr.Length - startPos) > replaceStr.Length)
                PadToSameSize(ref targetStr, ref replaceStr);

            newStr = ReplaceFirst(newStr, startPos, targetStr, replaceStr);
            startPos += replaceStr.Length;
            textLine = newStr;
        }

        protected override void Clear()
        {
            base.Clear();
            sectionTitleFound = true;
        }

        protected override bool IsNewSection(string textline)
        {
            return textline.Contains("<u>");
        }

        protected override async Task<string> PrepareFields(int lineNo, string textLine)
        {
            string[] substrings = textLine.Split(':');

            const int pre = 0;
            int field2Pos = 0;

            int startPos;
            UserDefinedPrintReportField f;

            if (substrings.Length == 2)
            {
                startPos = pre;
                int colonPos = textLine.IndexOf(':');

                f = await GetField(lineNo * 2 - 1);
                f.OrgLabel = substrings[0];
                f.OrgValue = substrings[1].TrimEnd();

                // An underlined label is stripped of its <u> tags, and the line is rebuilt as
                // <u>label</u>:value with the value's trailing spaces trimmed. The label text that
                // InsertField searches for then sits between the tags.
                if (f.OrgLabel.Contains("<u>"))
                {
                    f.OrgLabel = f.OrgLabel.Replace("<u>", "");
                    f.OrgLabel = f.OrgLabel.Replace("</u>", "");

                    if (f.OrgValue.Contains("</u>"))
                        f.OrgValue = f.OrgValue.Replace("</u>", "");

                    textLine = "<u>" + f.OrgLabel + "</u>:" + f.OrgValue;
                }

                Fields.Add(f);

                InsertField(f, ref textLine, ref startPos);
                return textLine;
            }
            
            if (substrings.Length == 3)
            {
                startPos = pre;
                int colonPos = textLine.IndexOf(':');
                string centertext = substrings[1];
                // The boundary between the first value and the second label is placed colonPos
                // characters before the end of the middle part, which assumes the second label is
                // as wide as the first. For example, in "Speed:12 km/h   Load:300", colonPos is 5
                // and the middle part "12 km/h   Load" has length 14, so centerTextEnd is 9.
                int centerTextEnd = centertext.Length - colonPos;

                if (centerTextEnd < 0)
                    return textLine; // error

                // If that position is a space, the next non-space character starts the second
                // label: index 10 in the example, giving value "12 km/h" and label "Load".
                // Otherwise the code backs up to just after the preceding space. If no boundary is
                // found, field2Pos stays 0, so the first value is empty and the whole middle part
                // becomes the second label.
                if (centerTextEnd < centertext.Length && centertext[centerTextEnd] == ' ')
                {
                    // the second field starts at the first non-space character after this position
                    for (int i = centerTextEnd; i < centertext.Length - 1; i++)
                        if (centertext[i] != ' ')
                        {
                            field2Pos = i;
                            break;
                        }
                }
                else
                {
                    // the second field starts right after the preceding space
                    for (int i = centerTextEnd; i >= 0; i--)
                        if (centertext[i] == ' ')
                        {
                            field2Pos = i + 1;
                            break;
                        }
                }

                f = await GetField(lineNo * 2 - 1);
                f.OrgLabel = substrings[0];
                f.OrgValue = centertext.Substring(0, field2Pos).TrimEnd();
                Fields.Add(f);

                InsertField(f, ref textLine, ref startPos);

                UserDefinedPrintReportField f2 = await GetField(lineNo * 2);
                f2.OrgLabel = centertext.Substring(field2Pos);
                f2.OrgValue = substrings[2].TrimEnd();
                Fields.Add(f2);

                InsertField(f2, ref textLine, ref startPos);
            }
            
            // Lines with no colon or more than two are returned unchanged.
            return textLine;
        }

        /// <summary>
        /// When active, the label is Label if the field is visible and empty otherwise; when
        /// inactive it is OrgLabel. For an OrgLabel under 20 characters, only the token is padded
        /// to that width, so the replacement text keeps its own length. Longer labels pad both the
        /// token and the text to a common width.
        /// </summary>
        protected override bool ReplaceLabel(ref string sourceStr, UserDefinedPrintReportField field, bool active)
        {
            string replaceStr = field.TemplateLabel;
            string newStr;

            if (active)
                newStr = field.IsVisible ? field.Label : "";
            else
                newStr = field.OrgLabel;

            replaceStr = "[" + replaceStr + "]";

            if (field.OrgLabel.Length<20) // no required alignment at this label width
                replaceStr = replaceStr.PadRight(field.OrgLabel.Length);
            else
            {
                replaceStr = replaceStr.PadRight(newStr.Length);
                newStr = newStr.PadRight(replaceStr.Length);
            }

            if (sourceStr.Contains(replaceStr))
            {
                sourceStr = sourceStr.Replace(replaceStr, newStr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Visible values get ": " before the edited or original value, and hidden ones become
        /// empty. Padding to a common width applies unless the token ends the line, ignoring
        /// trailing spaces.
        /// </summary>
        protected override bool ReplaceValue(ref string sourceStr, UserDefinedPrintReportField field, bool active)
        {
            string replaceStr = field.TemplateValue;
            string newStr;

            if (active)
                newStr = field.Value;
            else
                newStr = field.OrgValue;

            if (field.IsVisible)
                newStr = ": " + newStr;
            else
                newStr = "";

            replaceStr = valuePrefix + replaceStr + "]";

            if (!sourceStr.TrimEnd().EndsWith(replaceStr))
            {
                replaceStr = replaceStr.PadRight(newStr.Length);
                newStr = newStr.PadRight(replaceStr.Length);
            }

            if (sourceStr.Contains(replaceStr))
            {
                sourceStr = sourceStr.Replace(replaceStr, newStr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fields are taken only in section 1, and only from lines with a colon after the first
        /// character.
        /// </summary>
        protected override bool TextLineHasFields(string textLine)
        {
            return sectionNo == 1 && textLine.IndexOf(':') > 0;
        }

    }


}

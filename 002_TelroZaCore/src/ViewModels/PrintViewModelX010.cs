/*
 * Turns lines of an X010 brake-test printout into user-defined print fields by swapping each label
 * and value in the text for bracketed tokens; ReplaceLabel and ReplaceValue later put labels and
 * values back. PrepareFields splits a line at colons and at '<' and '>', and creates fields
 * numbered 2n-1 and 2n for line n, or field 9 for a line with no colon. It calls InsertField for
 * each field, which replaces the texts starting from a moving startPos. ReplaceLabel and
 * ReplaceValue pad the token and its replacement to a common width, so where padding applies the
 * line keeps its length and column positions. IsNewSection treats an all-uppercase line as a
 * section heading.
 */
using System.Threading.Tasks;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.Models;
using System;

namespace TelroZa.Core.ViewModels
{
    public class PrintViewModelX010 : PrintViewModelBrakeTest
    {
        private bool firstRemarkLine;

        public PrintViewModelX010(IDataService dataService, INavigationService navigationService, TSettings settings) :
            base(dataService, navigationService, settings)
        {
            RequestedBrakeSystem = TelroZa.Core.InspectionTest.Braketest.BrakeSystemIdentifier.X010;
            // Values are written after this marker. ReplaceValue uses the whole marker for visible
            // values and only the trimmed '>' otherwise.
            valueMarker = ">  ";
        }

        #region Methods

        /// <summary>
        /// Replaces the first occurrence, from startPos, of the field's original label with
        /// [TemplateLabel]. It then replaces "&gt;" plus the original value with the value token.
        /// In both steps PadToSameSize makes the two strings equal in size. An empty OrgLabel skips
        /// the label step, and an empty OrgValue skips the value step. After the label step,
        /// startPos moves to just before the next '&gt;'. After the value step it advances by the
        /// token length, so a second field on the same line is searched after this one.
        /// </summary>
        protected override void InsertField(UserDefinedPrintReportField field, ref string textLine, ref int startPos)
        {
            string replaceStr, targetStr, newStr;

            newStr = textLine;
            targetStr = field.OrgLabel;
            replaceStr = "f" + field.No.ToString();

            if (targetStr != "")
            {
                replaceStr = "[" + field.TemplateLabel + "]";

                PadToSameSize(ref targetStr, ref replaceStr);
                newStr = ReplaceFirst(newStr, startPos, targetStr, replaceStr);
            }

            startPos = newStr.IndexOf('>', startPos) - 1;

            if (!string.IsNullOrEmpty(field.OrgValue))
            {
                targetStr = ">" + field.OrgValue;
                replaceStr = valuePrefix + field.TemplateValue + "]";

                // The value token is padded only when more text than the token remains from
                // startPos.
                if ((newStr.Length - startPos) > replaceStr.Length)
                    PadToSameSize(ref targetStr, ref replaceStr);

                newStr = ReplaceFirst(newStr, startPos, targetStr, replaceStr);
                startPos += replaceStr.Length;
            }

            textLine = newStr;
        }

        /// <summary>
        /// A section heading is a non-empty line, other than "\n", with no "&lt;u&gt;" in its first
        /// half, whose text outside tags has uppercase letters and no lowercase ones.
        /// </summary>
        protected override bool IsNewSection(string textline)
        {
            return textline.Length > 0
                && !textline.Substring(0, textline.Length / 2).Contains("<u>")
                && textline != "\n"
                && ContainsUpperCaseOnly(textline);
        }

        /// <summary>
        /// Ignores characters between '&lt;' and '&gt;' and returns false at the first lowercase
        /// letter. It returns true only if at least one cased letter was seen. For example,
        /// "&lt;b&gt;RESULT 1&lt;/b&gt;" gives true, "Result" gives false, and "123" gives false
        /// because digits have no case.
        /// </summary>
        private bool ContainsUpperCaseOnly(string textline)
        {
            bool anyUpper = false;
            bool insideHtml = false;

            foreach (char c in textline)
            {
                if (c == '<')
                    insideHtml = true;
                else if (c == '>')
                    insideHtml = false;
                else if (!insideHtml)
                {
                    if (c != char.ToUpper(c))
                    {
                        return false;
                    }

                    anyUpper = anyUpper || c != char.ToLower(c);
                }
            }

            return anyUpper;
        }

        protected override async Task<string> PrepareFields(int lineNo, string textLine)
        {
            // Tokenized structure: [label][>value][label][>value]

            string[] outerSubstrings = textLine.Split(':');
            const int pre = 0;
            UserDefinedPrintReportField f;

            // base label and value
            if (outerSubstrings.Length == 1)
            {
                // With no colon, only field 9 is made, with no label and with element 2 of the
                // split as its value. For example, "A<u>B" splits into A, u and B, and gives B.
                string[] innerSubstrings = outerSubstrings[0].Split(new[] { '<', '>' });
                int startPos = pre;

                f = await GetField(9);
                f.OrgLabel = "";
                f.OrgValue = innerSubstrings[2];
                Fields.Add(f);

                InsertField(f, ref textLine, ref startPos);
            }

            // 2 labels + 2 values
            else if (outerSubstrings.Length == 2)
            {
                string[] innerSubstrings = outerSubstrings[0].Split(new[] { '<', '>' });
                int startPos = pre;

                // The first field has no label and takes element 2 of the part before the colon as
                // its value. The second field takes element 4 of that part as its label and
                // element 2 of the part after the colon as its value.
                f = await GetField(lineNo * 2 - 1);
                f.OrgLabel = "";
                f.OrgValue = innerSubstrings[2];
                Fields.Add(f);

                InsertField(f, ref textLine, ref startPos);

                string[] innerSubstrings2 = outerSubstrings[1].Split(new[] { '<', '>' });

                f = await GetField(lineNo * 2);
                f.OrgLabel = innerSubstrings[4].Trim();
                f.OrgValue = innerSubstrings2[2];
                Fields.Add(f);

                startPos = textLine.IndexOf(f.OrgLabel);
                // Colons become spaces, and the label is extended with the text after the colon up
                // to the next '<' or '>'. This keeps the label that InsertField searches for
                // matching the changed line.
                textLine = textLine.Replace(':', ' ');
                f.OrgLabel = f.OrgLabel + " " + innerSubstrings2[0];

                InsertField(f, ref textLine, ref startPos);
            }

            // label, centered label and value
            else if (outerSubstrings.Length == 3)
            {
                // base label and value
                f = await GetField(lineNo * 2 - 1);
                // With two colons, the first field's label is the text before the first colon,
                // trimmed, and the search starts where that label appears. Its value is whatever
                // GetField returned.
                f.OrgLabel = outerSubstrings[0].Trim();
                int startPos = textLine.IndexOf(f.OrgLabel);
                Fields.Add(f);

                InsertField(f, ref textLine, ref startPos);

                // label (centered) and next value
                UserDefinedPrintReportField f2 = await GetField(lineNo * 2);
                string[] innerSubstr1 = outerSubstrings[1].Split(new[] { '<', '>' });
                string[] innerSubstr2 = outerSubstrings[2].Split(new[] { '<', '>' });
                // The second label is the middle part, trimmed and appended to the label GetField
                // returned, then extended as in the one-colon case.
                f2.OrgLabel += outerSubstrings[1].Trim();
                f2.OrgValue = innerSubstr2[2];
                Fields.Add(f2);

                startPos = textLine.IndexOf(f2.OrgLabel);
                f2.OrgLabel = f2.OrgLabel + " " + innerSubstr2[0];
                textLine = textLine.Replace(':', ' ');

                InsertField(f2, ref textLine, ref startPos);
            }

            return textLine;
        }

        /// <summary>
        /// When active, a visible field with a label shows LabelTrunced with its trailing spaces
        /// replaced by a colon, padded back to the original width. For example, "Name  " becomes
        /// "Name: ", while "Speed" grows to "Speed:". A hidden field becomes spaces as wide as
        /// OrgLabel, and an inactive one gets OrgLabel back. Token and text are then padded to the
        /// same width, so the token is found only when followed by enough spaces.
        /// </summary>
        protected override bool ReplaceLabel(ref string sourceStr, UserDefinedPrintReportField field, bool active)
        {
            string replaceStr = field.TemplateLabel;
            string newStr;

            if (active)
            {
                if (field.IsVisible && field.HasLabel)
                {
                    newStr = field.LabelTrunced;
                    newStr = (newStr.TrimEnd() + ":").PadRight(newStr.Length);
                }
                else
                    newStr = new string(' ', field.OrgLabel.Length);
            }

            else
                newStr = field.OrgLabel;

            replaceStr = "[" + replaceStr + "]";
            replaceStr = replaceStr.PadRight(newStr.Length);
            newStr = newStr.PadRight(replaceStr.Length);

            if (sourceStr.Contains(replaceStr))
            {
                sourceStr = sourceStr.Replace(replaceStr, newStr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A visible value follows the full marker, with its trailing spaces trimmed. A hidden
        /// field gets "&gt;" plus blanks as wide as OrgValue when it has a value, and nothing
        /// otherwise. Inactive gives "&gt;" and OrgValue. Padding to a common width is skipped when
        /// the token ends the line, since nothing follows it to align.
        /// </summary>
        protected override bool ReplaceValue(ref string sourceStr, UserDefinedPrintReportField field, bool active)
        {
            string replaceStr = field.TemplateValue;
            string newStr;

            if (active)
            {
                if (field.IsVisible)
                     newStr = valueMarker + field.Value.TrimEnd();
                else
                    if (field.HasValue)
                        newStr = valueMarker.Trim() + new string(' ', field.OrgValue.Length);
                    else
                        newStr = "";
            }
            else
                newStr = valueMarker.Trim() + field.OrgValue;

            replaceStr = valuePrefix + replaceStr + "]";

            if (!sourceStr.EndsWith(replaceStr))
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
        /// A line has fields when it holds "&lt;u&gt;" past its first character, and either the
        /// section is 1 or Fields is below MaxFieldCount.
        /// </summary>
        protected override bool TextLineHasFields(string textLine)
        {
            return textLine.IndexOf("<u>") > 0 && (sectionNo == 1 || Fields.Count< UserDefinedPrintFields.MaxFieldCount);
        }

        #endregion
    }
}

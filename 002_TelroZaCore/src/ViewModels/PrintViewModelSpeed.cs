/*
 * Builds an HTML speed-test report as a series of lines passed to AddLine. It writes a header with
 * the time, date and station details, then a customer and vehicle table of user-defined print
 * fields, then a table with one row per speed sample. PrepareDocument runs when OnAppearing finds
 * Rows empty; it fills Fields with fields 1 to 8, writes rows of bracketed placeholder tokens for
 * them, and ends with SaveBuffer and IsReady. AddData writes the measurement table from the
 * SpeedTest taken from the navigation parameter. ReplaceLabel and ReplaceValue swap a field's
 * tokens for its edited or original text, and the table helpers share GetColumnSpans, so an empty
 * string widens the cell before it.
 */
using System.Threading.Tasks;
using TelroZa.Core.Services.Interfaces;
using System;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.InspectionTest;

namespace TelroZa.Core.ViewModels
{
    public class PrintViewModelSpeed : PrintViewModel
    {
        /// <summary>
        /// Measurement source for AddData. When the navigation parameter carries no SpeedTest, an
        /// empty SpeedTest(null, null) is used, so this field is never null.
        /// </summary>
        private readonly SpeedTest data;

        public PrintViewModelSpeed(IDataService dataService, INavigationService navigationService, TSettings settings, NavigationParameter param) :
            base(dataService, navigationService, settings)
        {
            reportType = ReportType.SpeedTest;
            RequestedBrakeSystem = BrakeSystemIdentifier.X05;
            valueMarker = "";
            Fields.Active = true;
            // Starts with empty rows, HTML buffers and fields. OnAppearing relies on Rows being
            // empty to trigger PrepareDocument.
            Clear();

            if (param?.Param is SpeedTest)
                data = param.Param as SpeedTest;
            else
                data = new SpeedTest(null, null);
        }

        /// <summary>
        /// Emits one table cell whose inner element uses the style name as its tag. For example,
        /// ("12.5", 1, h3, center) gives &lt;td colspan=1&gt;&lt;h3
        /// style=text-align:center&gt;12.5&lt;/h3&gt;&lt;/td&gt;. An empty value becomes a single
        /// space, so the element is never empty.
        /// </summary>
        private void AddCell(string value, int colspan, TextStyle style, LineAligment alignment = LineAligment.center)
        {
            if (value == "")
                value = " ";

            AddLine(string.Format(@"<td colspan={0}><{1} style=text-align:{2}>{3}</{4}></td>", 
                colspan, style, alignment, value, style));
        }

        /// <summary>
        /// Emits a horizontal rule. For thick lines the class is built from "short" for pct60, a
        /// dashed or dotted part and "-thick&gt;", and TrimStart removes a leading dash. The
        /// defaults give &lt;br&gt;&lt;hr class=thick&gt;, and pct60 solid gives &lt;br&gt;&lt;hr
        /// class=short-thick&gt;. A thin line always gives a plain &lt;br&gt;&lt;hr/&gt;, whatever
        /// the length and type.
        /// </summary>
        private void AddHzLine(LineLength lineLength = LineLength.pct90, 
                               LineThickness lineThickness = LineThickness.thick, 
                               LineType lineType = LineType.solid)
        {
            string text1 = "<br><hr class=";
            string text2 = "";

            if (lineLength == LineLength.pct60)
                text2 += "short";

            if (lineType == LineType.dashed)
                text2 += "-dashed-";
            else if (lineType == LineType.dotted)
                text2 += "-dotted-";

            if (lineThickness == LineThickness.thick)
                text2 += "-thick>";
            else
            {
                text1 = "<br><hr/>";
                text2 = "";
            }

            text1 += text2.TrimStart('-');
            AddLine(text1);
        }

        /// <summary>
        /// Writes one text element. Its tag comes from the style (h1, h2 or h3, or p for any other
        /// style), and its text-align comes from the alignment (left when none matches). For
        /// example, (title, h1, center) gives &lt;h1 style =
        /// text-align:center;&gt;title&lt;/h1&gt;. Empty text becomes a single space.
        /// </summary>
        private void AddLine(string text, TextStyle style, LineAligment alignment)
        {
            string pre = "";
            string post = "";

            string label1 = "left";
            string label2 = "p";

            switch (alignment)
            {
                case LineAligment.left:
                    pre += "<p style = text-align:left;>";
                    post += "</p>";
                    label1 = "left";
                    break;

                case LineAligment.center:
                    pre += "<p style = text-align:center;>";
                    post += "</p>";
                    label1 = "center";
                    break;

                case LineAligment.right:
                    pre += "<p style = text-align:right;>";
                    post += "</p>";
                    label1 = "right";
                    break;
            }

            switch (style)
            {
                case TextStyle.h1:
                    pre += "<h1 style = text-align:center;>";
                    post = "</h1>" + post;
                    label2 = "h1";
                    break;

                case TextStyle.h2:
                    pre += "<h2>";
                    post = "</h2>" + post;
                    label2 = "h2";
                    break;

                case TextStyle.h3:
                    pre += "<h3>";
                    post = "</h3>" + post;
                    label2 = "h3";
                    break;


            }

            if (text == "")
                text = " ";

            AddLine("<" + label2 + " style = text-align:" + label1 + ";>" + text + "</" + label2 + ">");
        }

        /// <summary>
        /// Shorthand that renders the row in h3.
        /// </summary>
        private void AddRow(LineAligment alignment, params string[] values)
        {
            AddRow(TextStyle.h3, alignment, values);
        }

        /// <summary>
        /// Emits one &lt;tr&gt; row. A value followed by empty strings becomes one cell spanning
        /// them, and the empty strings produce no cell of their own. The row therefore keeps its
        /// column count unless it starts with empty strings.
        /// </summary>
        private void AddRow(TextStyle style, LineAligment alignment, params string[] values)
        {
            int[] colspans = GetColumnSpans(values);

            AddLine("<tr>");

            for (int i = 0; i < values.Length; i++)
            {
                if (colspans[i] > 0)
                    AddCell(values[i], colspans[i], style, alignment);
            }

            AddLine("</tr>");
        }

        /// <summary>
        /// Resets the row list, both HTML buffers and the field list. HtmlText2 restarts with an
        /// 80% wide rule rather than empty.
        /// </summary>
        private void Clear()
        {
            Rows.Clear();
            HtmlText  = "";
            HtmlText2 = "<hr size=20 width=80% align=center>";
            Fields.Clear();
        }

        private void EndTable()
        {
            AddLine("</table>");
        }

        /// <summary>
        /// Walks from right to left, counting each run of empty strings into the span of the
        /// nearest non-empty value on its left; the empty strings themselves get 0. For example,
        /// ["A", "", "B", ""] gives [2, 0, 2, 0]. Leading empty strings, as in ["", "A"] giving [0,
        /// 1], belong to no cell.
        /// </summary>
        private int[] GetColumnSpans(params string[] values)
        {
            int span = 1;
            int[] result = new int[values.Length];

            for (int i = values.Length - 1; i >= 0; i--)
            {
                if (values[i] == "")
                {
                    span++;
                    result[i] = 0;
                }
                else
                {
                    result[i] = span;
                    span = 1;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the default label for field numbers 1 to 8. When Slovenian is active it returns
        /// fixed Slovenian text. Otherwise it returns a translation for fields 2, 4, 5, 6 and 7,
        /// and an empty string for fields 1, 3 and 8 and any other number. An empty default means
        /// ReplaceLabel writes neither label nor colon for an inactive field.
        /// </summary>
        private string GetDefaultLabelText(int fieldNo)
        {
            bool slovenian = LanguageManager.LanguageIs("Slovenian");

            switch (fieldNo)
            {
                case 1:
                        if (slovenian)
                                return "Ime in priimek";
                    break;

                case 2:
                    if (slovenian)
                        return "Identifikacijska oznaka";
                    else
                        return Translate("_RegNo");

                case 3:
                    if (slovenian)
                        return "Roj. podatki";
                    break;

                case 4:
                    if (slovenian)
                        return "Znamka, tip";
                    else
                        return Translate("_FirstRegYear");

                case 5:
                    if (slovenian)
                        return "Prebivališče";
                    else
                        return Translate("_Phone");

                case 6:
                    if (slovenian)
                        return "Merilnik hitrosti";
                    else
                        return Translate("_Speedometer");

                case 7:
                    if (slovenian)
                        return "Meritve opravil";
                    else
                        return Translate("_Email");

                case 8:
                    if (slovenian)
                        return "Opombe";
                    break;
            }

            return "";
        }

        /// <summary>
        /// Builds the page header and field table from scratch. Each field is awaited from
        /// GetField, given its default label and original value, and added to Fields in number
        /// order 1 to 8. Two fields go in each row, and both are added before the row holding their
        /// tokens is written.
        /// </summary>
        private async Task PrepareDocument()
        {
            Clear();
            // Puts the short time on the left and today's date on the right of one h3 line, both
            // formatted in the current culture.
            AddLine("<h3><span style=float:left>" + DateTime.Now.ToString("t") + "</span><span style=float:right>" + DateTime.Today.ToString("d") + "</span></h3>");

            AddLine(Translate("_SpeedTestReport", "Speed test report"), TextStyle.h1, LineAligment.center);

            AddLine(settings.StationName, TextStyle.h2, LineAligment.center);
            AddLine(settings.StationAddress, TextStyle.h3, LineAligment.center);
            AddLine(settings.StationCity, TextStyle.h3, LineAligment.center);

            // Phone and web lines are written only when set, so no blank h3 lines appear.
            if (settings.StationPhone != "")
                AddLine(settings.StationPhone, TextStyle.h3, LineAligment.center);

            if (settings.StationWeb != "")
                AddLine(settings.StationWeb, TextStyle.h3, LineAligment.center);


            AddHzLine();
            // Four grid columns. The empty headers give Customer and Vehicle a colspan of 2 each,
            // so each spans a label column and a value column.
            StartTable(80, Translate("_Customer"), "", Translate("_Vehicle"), "");

            UserDefinedPrintReportField f1 = await GetField(1);
            f1.OrgLabel = GetDefaultLabelText(1);
            f1.OrgValue = ""; // no customer to report

            Fields.Add(f1);

            UserDefinedPrintReportField f2 = await GetField(2);
            f2.OrgLabel = GetDefaultLabelText(2);
            // Anonymous mode blanks the registration number; otherwise it is read from the current
            // test.
            f2.OrgValue = AppControl.AnonymousMode ? "" : TelroZa.Core.AppControl.CoreControl.appControl.CurrentTest.REGNO;

            Fields.Add(f2);

            // Placeholder tokens for the labels and values of fields 1 and 2. Each becomes its own
            // cell because none is empty.
            AddRow(TextStyle.h3, LineAligment.left, "[f1]", "[v1]", "[f2]", "[v2]");

            f1 = await GetField(3);
            f1.OrgLabel = GetDefaultLabelText(3);
            f1.OrgValue = ""; // no customer to report

            Fields.Add(f1);

            f2 = await GetField(4);
            f2.OrgLabel = GetDefaultLabelText(4);
            f2.OrgValue = ""; // no vehicle to report

            Fields.Add(f2);

            AddRow(TextStyle.h3, LineAligment.left, "[f3]", "[v3]", "[f4]", "[v4]");

            f1 = await GetField(5);
            f1.OrgLabel = GetDefaultLabelText(5);
            f1.OrgValue = ""; // no customer to report

            Fields.Add(f1);

            f2 = await GetField(6);
            f2.OrgLabel = GetDefaultLabelText(6);
            // Field 6 carries the current test's mileage, which is blanked in anonymous mode.
            f2.OrgValue = AppControl.AnonymousMode ? "" : TelroZa.Core.AppControl.CoreControl.appControl.CurrentTest.Mileage;
            if (f2.OrgValue == "-1") // as set by the application
                f2.OrgValue = "";

            Fields.Add(f2);

            AddRow(TextStyle.h3, LineAligment.left, "[f5]", "[v5]", "[f6]", "[v6]");

            f1 = await GetField(7);
            f1.OrgLabel = GetDefaultLabelText(7);
            f1.OrgValue = ""; // no customer to report

            Fields.Add(f1);

            f2 = await GetField(8);
            f2.OrgLabel = GetDefaultLabelText(8);
            f2.OrgValue = ""; // no vehicle to report

            Fields.Add(f2);

            AddRow(TextStyle.h3, LineAligment.left, "[f7]", "[v7]", "[f8]", "[v8]");

            EndTable();

            // A thin rule, which AddHzLine renders as a plain <hr/> despite the shorter length.
            AddHzLine(LineLength.pct60, LineThickness.thin);

            SaveBuffer();

            // IsReady is set only after the whole document has been written and SaveBuffer has
            // run.
            IsReady = true;
        }

        /// <summary>
        /// Opens a centered table of the given width percentage, writes a sizing row of equal-width
        /// empty cells, then writes the headers as a centered h2 row. Each column width is 1/n as a
        /// percentage with six decimals. For example, 4 headers give 25.000000%, with the decimal
        /// separator following the current culture. Spaces are stripped because some cultures put
        /// one before the percent sign.
        /// </summary>
        private void StartTable(int widthPct, params string[] headers)
        {
            double colWidth = 1.0;
            string tdWidth = "100%";

            colWidth /= headers.Length;

            tdWidth = string.Format(string.Format("{0:P6}", colWidth)).Replace(" ", string.Empty);
            int[] colspans = GetColumnSpans(headers);

            AddLine(string.Format(@"<table align=center width={0}%>", widthPct));
            AddLine("<tr>");

            foreach (string header in headers)
            {
                AddLine(string.Format(@"<td width=" + tdWidth + "></td>"));
            }

            AddLine("</tr>");

            // Header cells reuse the colspan merging, so an empty header string widens the header
            // before it, while the sizing row keeps one cell per header.
            AddRow(TextStyle.h2, LineAligment.center, headers);
        }

    #region Base Implementation Methods

        /// <summary>
        /// Writes the measurement table. The number, distance and speed columns are always present.
        /// A target column and a difference column are added around distance, speed or both when
        /// the data list enables them, giving 3, 5 or 7 columns. Table width is 100 * numCol / 7 in
        /// integer math, so 3 columns give 42%, 5 give 71% and 7 give 100%.
        /// </summary>
        protected override void AddData()
        {
            bool useDistTarget = data.DataList.UseDistanceTarget;
            bool useSpeedTarget = data.DataList.UseSpeedTarget;

            int numCol = 3 + (useDistTarget ? 2 : 0) + (useSpeedTarget ? 2 : 0);

            // The values array is reused for every row. Each row overwrites all numCol entries in
            // the same order as the labels, and none of them is ever empty, so every cell gets
            // colspan 1.
            string[] values = new string[numCol];
            string[] labels = new string[numCol];
            int i = 0;

            labels[i++] = Translate("_NumberAsNo");

            if (useDistTarget)
                labels[i++] = Translate("_Target");

            labels[i++] = Translate("_Distance");

            if (useDistTarget)
                labels[i++] = Translate("_Diff") + "(%)";

            if (useSpeedTarget)
                labels[i++] = Translate("_Target");

            labels[i++] = Translate("_Speed");

            if (useSpeedTarget)
                labels[i++] = Translate("_Diff") + "(%)";

            StartTable(100 * numCol / 7, labels);

            // Writes one row per sample, with numbers to one decimal; for example, 12.345 gives
            // 12.3.
            foreach (SpeedData sd in data.DataList)
            {
                int j = 0;

                values[j++] = sd.No.ToString();

                if (useDistTarget)
                    values[j++] = sd.TargetDistance.ToString("0.0");

                values[j++] = sd.Distance.ToString("0.0");

                if (useDistTarget)
                    values[j++] = sd.DistanceDiffPct.ToString("0.0");

                if (useSpeedTarget)
                    values[j++] = sd.TargetSpeed.ToString("0.0");

                values[j++] = sd.Speed.ToString("0.0");

                if (useSpeedTarget)
                    values[j++] = sd.SpeedDiffPct.ToString("0.0");

                AddRow(TextStyle.h3, LineAligment.center, values);
            }

            EndTable();
        }

        /// <summary>
        /// Builds the document only on first appearance, while Rows is still empty, then runs the
        /// OK command every time. The method is async void, so callers cannot await the document
        /// build.
        /// </summary>
        public override async void OnAppearing()
        {
            if (Rows.Count == 0)
                await PrepareDocument();

            ExecuteOKCommand();
        }

        /// <summary>
        /// Replaces every occurrence of [TemplateLabel] in sourceStr. When active, a visible field
        /// with a non-empty Label gets "Label:", and any other field gets nothing. When inactive,
        /// the original label is used with a colon, or nothing if it is empty. Returns whether the
        /// token was found.
        /// </summary>
        protected override bool ReplaceLabel(ref string sourceStr, UserDefinedPrintReportField field, bool active)
        {
            string replaceStr = field.TemplateLabel;
            string newStr = "";

            if (active)
                newStr = field.IsVisible && field.Label != "" ? field.Label + ":" : "";
            else if (field.OrgLabel != "")
                newStr = field.OrgLabel + ":";

            replaceStr = "[" + replaceStr + "]";

            if (sourceStr.Contains(replaceStr))
            {
                sourceStr = sourceStr.Replace(replaceStr, newStr);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces every occurrence of valuePrefix + TemplateValue + "]" with the edited Value
        /// when active, or with OrgValue otherwise. A hidden field always gets an empty string.
        /// Returns whether the token was present.
        /// </summary>
        protected override bool ReplaceValue(ref string sourceStr, UserDefinedPrintReportField field, bool active)
        {
            string replaceStr = field.TemplateValue;
            string newStr;

            if (active)
                newStr = field.Value;
            else
                newStr = field.OrgValue;

            if (!field.IsVisible)
                newStr = "";

            replaceStr = valuePrefix + replaceStr + "]";

            if (sourceStr.Contains(replaceStr))
            {
                sourceStr = sourceStr.Replace(replaceStr, newStr);
                return true;
            }

            return false;
        }

    #endregion
    }
}

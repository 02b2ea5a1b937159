using System.Net;
using System.Text;

namespace TelroZa.Core.PrintTemplates
{
    /// <summary>
    /// Turns the rows of a print-out into one HTML page. Each row's text is HTML-escaped and
    /// written as it is, one after the other, in a block that keeps spaces and line breaks, so the
    /// fixed-width columns of a tester print-out stay aligned. The markup of the page itself is
    /// indented with tabs.
    /// </summary>
    public class ListPrintTemplate
    {
        public PrintModel<RowModel> Model { get; set; }

        public string GenerateString()
        {
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n");
            html.Append("<html>\n");
            html.Append("\t<head>\n");
            html.Append("\t\t<meta charset=\"utf-8\" />\n");
            html.Append("\t</head>\n");
            html.Append("\t<body>\n");
            html.Append("\t\t<div style=\"white-space: pre; font-family: monospace;\">");
            if (Model != null)
            {
                foreach (RowModel row in Model)
                {
                    html.Append(WebUtility.HtmlEncode(row.LineOfText ?? string.Empty));
                }
            }
            html.Append("</div>\n");
            html.Append("\t</body>\n");
            html.Append("</html>\n");
            return html.ToString();
        }
    }
}

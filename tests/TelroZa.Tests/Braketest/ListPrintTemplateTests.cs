/*
 * Renders a two-row X200 print model through ListPrintTemplate and checks that the rows appear
 * HTML-escaped, in order, after the body tag.
 */
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.PrintTemplates;
using Xunit;

namespace TelroZa.Tests.Braketest
{
    public class ListPrintTemplateTests
    {
        [Fact]
        public void PrintRowsAreWrittenEscapedAndInOrderIntoOnePage()
        {
            var rows = new PrintModel<RowModel> { Braketester = BrakeSystemIdentifier.X200 };
            // The tags in this row are expected back as text, not markup.
            rows.Add(new RowModel { LineOfText = "<b>BRAKE TEST</b>\n", Metadata = "1" });
            rows.Add(new RowModel { LineOfText = "Left & right:  300  400\n", Metadata = "2" });
            var template = new ListPrintTemplate { Model = rows };

            string html = template.GenerateString();

            Assert.Contains("\n\t<body>", html);
            // The rows follow each other directly, with no separator added.
            Assert.Contains("&lt;b&gt;BRAKE TEST&lt;/b&gt;\nLeft &amp; right:  300  400\n", html);
            Assert.True(html.IndexOf("<body>") < html.IndexOf("BRAKE TEST"));
        }
    }
}

namespace TelroZa.Droid.Helpers
{
    /// <summary>
    /// One HTML-to-PDF conversion handed to IPDFConverter.ConvertHTMLtoPDF. Nothing creates one
    /// yet, so it carries no members.
    /// </summary>
    public class HtmlToPDF
    {
    }
}

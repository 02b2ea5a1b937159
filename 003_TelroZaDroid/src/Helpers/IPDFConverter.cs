/*
 * Declares a three-state PDF status, a filename callback type and an HTML-to-PDF conversion call.
 */
namespace TelroZa.Droid.Helpers
{
	public enum PDFEnum
	{
		Started,
		Failed,
		Completed
	}

	public delegate void OnFileWriteCompletedEventHandler(string filename);

	public interface IPDFConverter
	{

		void ConvertHTMLtoPDF(HtmlToPDF htmlToPdf);
	}
}

/*
 * Declares read-only access to a document file path and a resources base URL.
 */
namespace TelroZa.Droid.Helpers
{
    public interface IFileHelper
    {
        string DocumentFilePath
        {
            get;
        }

        string ResourcesBaseUrl
        {
            get;
        }
    }
}

/*
 * Sets, reads and clears text held on the clipboard.
 */
namespace TelroZa.Core.Communication.Interfaces
{
    public interface IClipboard
    {
        void SetText(string value);

        string GetText();

        void ClearText();
    }
}

/*
 * Reads, writes and clears plain text on the Android system clipboard. Each call fetches the
 * clipboard service from the application context and casts it to the older clipboard API to use
 * its text property.
 */
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;

namespace DroidLib.Communication
{
    public class ClipboardDroid : IClipboard
    {
        static Android.Content.ClipboardManager Clipboard
        {
            get
            {
                return (Android.Content.ClipboardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ClipboardService);
            }
        }

        public void SetText(string value)
        {
            ((Android.Text.ClipboardManager)Clipboard).Text = value;
        }

        public string GetText()
        {
            return ((Android.Text.ClipboardManager)Clipboard).Text;
        }

        /// <summary>
        /// Clearing stores an empty string rather than removing the clip.
        /// </summary>
        public void ClearText()
        {
            ((Android.Text.ClipboardManager)Clipboard).Text = "";
        }
    }
}

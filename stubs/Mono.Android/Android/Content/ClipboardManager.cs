// Stands in for Android.Content.ClipboardManager: the system clipboard, held in memory.
namespace Android.Content
{
    public class ClipboardManager : Android.Text.ClipboardManager
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();

        string text;

        public override string Text
        {
            get { return text; }
            set { text = value; }
        }
    }
}

// Stands in for Android.Content.Intent: an action with its data, type, flags and extras. Its
// ToString is the one line the stand-in prints when an intent is started or broadcast.
using System.Collections.Generic;
using System.Text;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        const string ActionChooser = "android.intent.action.CHOOSER";
        const string ExtraIntent = "android.intent.extra.INTENT";
        const string ExtraTitle = "android.intent.extra.TITLE";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        string type;
        ActivityFlags flags;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent(ActionChooser);
            chooser.extras[ExtraIntent] = target;
            chooser.extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            // Unlike Android, where SetData clears a type set before, the type is kept here.
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            // Unlike Android, where SetType clears the data set before, the data is kept here.
            this.type = type;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out object value) && value is int number ? number : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(Action ?? "(no action)");
            if (Data != null)
            {
                text.Append(" data=").Append(Data);
            }
            if (type != null)
            {
                text.Append(" type=").Append(type);
            }
            if (flags != 0)
            {
                text.Append(" flags=").Append(flags);
            }
            foreach (KeyValuePair<string, object> extra in extras)
            {
                string value = extra.Value is string[] values ? string.Join(",", values) : extra.Value is Intent inner ? "{" + inner + "}" : extra.Value?.ToString();
                text.Append(' ').Append(extra.Key).Append('=').Append(value);
            }
            return text.ToString();
        }
    }
}

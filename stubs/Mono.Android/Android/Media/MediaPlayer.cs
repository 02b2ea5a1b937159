// Stands in for Android.Media.MediaPlayer: playing a sound prints its name on the console; it
// ends at once, as there is no loudspeaker.
using System;
using Android.Content.Res;
using Android.OS;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        string source;

        public event EventHandler Completion;

        public void SetDataSource(AssetFileDescriptor afd)
        {
            source = afd.Name;
        }

        public void Prepare()
        {
        }

        public void Start()
        {
            MainLoop.Print("[play] " + source);
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Release()
        {
            source = null;
        }
    }
}

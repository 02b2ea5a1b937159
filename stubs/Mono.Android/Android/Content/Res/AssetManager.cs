// Stands in for Android.Content.Res.AssetManager: the app's assets are the files under the
// folder Assets beside the program.
using System;
using System.IO;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }

        /// <summary>The asset to play or read; an IOException when there is none.</summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", fileName)))
            {
                throw new Java.IO.IOException(fileName);
            }
            return new AssetFileDescriptor(fileName);
        }
    }
}

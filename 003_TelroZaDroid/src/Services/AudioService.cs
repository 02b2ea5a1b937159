using Android.Content.Res;
using Android.Media;
using System;
using TelroZa.Core.Services.Interfaces;
using AndroidApp = Android.App.Application;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// Plays a sound file from the app's assets; the player is released when the sound ends.
    /// </summary>
    public class AudioService : IAudio
    {
        /// <summary>
        /// A file that is not among the assets, or cannot be played, is skipped.
        /// </summary>
        public void PlayAudioFile(string fileName)
        {
            try
            {
                AssetFileDescriptor descriptor = AndroidApp.Context.Assets.OpenFd(fileName);
                MediaPlayer player = new MediaPlayer();
                player.Completion += (sender, e) => player.Release();
                player.SetDataSource(descriptor);
                descriptor.Close();
                player.Prepare();
                player.Start();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("AudioService::PlayAudioFile - {0}", e.Message);
            }
        }
    }
}

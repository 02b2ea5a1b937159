using System;
using Xamarin.Forms;

namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// The app's dispatcher (CoreControl.CoreDispatcher): runs the action later on the main thread
    /// through Xamarin.Forms.
    /// </summary>
    public class MainThreadDispatcher : ICoreDispatcher
    {
        public void BeginInvoke(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}

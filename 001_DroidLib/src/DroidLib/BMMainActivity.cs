/*
 * Forms activity exposing a static Instance and a delegate through which activity results reach
 * subscribers such as Android_dependency.
 */
using Android.App;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace DroidLib
{
    public class BMMainActivity : FormsApplicationActivity
    {
        public static BMMainActivity Instance { get; protected set; }

        #region Response Listner Logic

        public delegate void OnActivityCompletedEvent(int requestCode, Result resultCode, Intent data);
        public OnActivityCompletedEvent OnActivityCompleted;

        #endregion
    }
}

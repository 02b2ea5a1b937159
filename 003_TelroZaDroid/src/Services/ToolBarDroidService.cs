using Android.App;
using Android.Views;
using Android.Widget;
using DroidLib;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// The titles of the activity's action bar: the title on the left, the subtitle under it, and
    /// a centred title shown in place of both while the custom view is on.
    /// </summary>
    public class ToolBarDroidService : IToolbarService
    {
        /// <summary>
        /// The subtitle last set, which RestoreSubtitle shows again.
        /// </summary>
        string subtitle;
        TextView centerTitle;

        ActionBar Bar
        {
            get { return BMMainActivity.Instance?.ActionBar; }
        }

        public void HideSubtitle()
        {
            if (Bar != null)
            {
                Bar.Subtitle = null;
            }
        }

        public void RestoreSubtitle()
        {
            if (Bar != null)
            {
                Bar.Subtitle = subtitle;
            }
        }

        public void SetCenterTitle(string centerTitle)
        {
            CenterTitle().Text = centerTitle;
        }

        public void SetSubtitle(string subtitle)
        {
            this.subtitle = subtitle;
            if (Bar != null)
            {
                Bar.Subtitle = subtitle;
            }
        }

        public void SetLeftTitle(string leftTitle)
        {
            if (Bar != null)
            {
                Bar.Title = leftTitle;
            }
        }

        public void TurnOffCustomView()
        {
            if (Bar != null)
            {
                Bar.SetDisplayShowCustomEnabled(false);
                Bar.SetDisplayShowTitleEnabled(true);
            }
        }

        public void TurnOnCustomView()
        {
            if (Bar != null)
            {
                Bar.SetCustomView(CenterTitle());
                Bar.SetDisplayShowTitleEnabled(false);
                Bar.SetDisplayShowCustomEnabled(true);
            }
        }

        /// <summary>
        /// Takes the app icon off the bar.
        /// </summary>
        public void ChangeIcon()
        {
            Bar?.SetIcon(Android.Resource.Color.Transparent);
        }

        TextView CenterTitle()
        {
            if (centerTitle == null)
            {
                centerTitle = new TextView(BMMainActivity.Instance);
                centerTitle.Gravity = GravityFlags.Center;
            }
            return centerTitle;
        }
    }
}

using Android.Graphics;
using Android.Views;
using DroidLib;
using System;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Droid.Services
{
    /// <summary>
    /// Tells when the on-screen keyboard comes up or goes: on each layout of the activity's window
    /// the visible part is compared with the whole; a keyboard takes more than a quarter of it.
    /// </summary>
    public class SoftwareKeyboardService : ISoftwareKeyboardService
    {
        readonly View rootView;
        bool keyboardShown;

        public event SoftwareKeyboardEventHandler Hide;
        public event SoftwareKeyboardEventHandler Show;

        public SoftwareKeyboardService()
        {
            rootView = BMMainActivity.Instance.Window.DecorView;
            rootView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;
        }

        void OnGlobalLayout(object sender, EventArgs e)
        {
            Rect visible = new Rect();
            rootView.GetWindowVisibleDisplayFrame(visible);
            int height = rootView.RootView.Height;
            bool shown = height - visible.Height() > height / 4;
            if (shown == keyboardShown)
            {
                return;
            }
            keyboardShown = shown;
            if (shown)
            {
                Show?.Invoke(this, new SoftwareKeyboardEventArgs());
            }
            else
            {
                Hide?.Invoke(this, new SoftwareKeyboardEventArgs());
            }
        }
    }
}

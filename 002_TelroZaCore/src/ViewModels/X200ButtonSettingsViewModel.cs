/*
 * Quick button setup page for the X200 keypad. It builds every X200 guide button and maps the
 * saved commands onto them, dropping any that match no button. SaveQuickButtons writes the current
 * selection back to settings.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Settings;
using TelroZa.Core.Services;
using TelroZa.Core.ViewModels.Interfaces;
using System.Linq;
using TelroZa.Core.Interfaces;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Core.ViewModels
{
    public class X200ButtonSettingsViewModel : ButtonSettingsViewModel, IQuickButtonsSettingsViewModel
    {
        private X200GuideKeyPad  keyPadButtons;
        public X200ButtonSettingsViewModel(TSettings settings) : base(settings)
        {
            keyPadButtons = new X200GuideKeyPad();
            Buttons = keyPadButtons.X200Buttons();
            SetPageCaption("X200 _QuickButtons", true, false);
            InitQuickButtons();
        }

        private void InitQuickButtons()
        {
            // Saved commands with no matching button are skipped; duplicate button
            // commands make SingleOrDefault throw.
            ButtonsInGuide = settings?.X200QuickButtons?.Select(b => Buttons.SingleOrDefault(n => n.Command == b)).Where(n => n != null).ToList();
        }

        protected override void SaveQuickButtons()
        {
            // InitQuickButtons already drops unmatched commands, so the loaded entries are not
            // null here. This method saves immediately after writing the list.
            settings.X200QuickButtons = ButtonsInGuide.Select(button => button.Command).ToList();
            settings.Save();
        }
    }
}

/*
 * Quick button setup page for the X010 keypad. It builds every X010 guide button, loads the saved
 * command list into ButtonsInGuide, and writes the list back to settings when the page disappears.
 */
using TelroZa.Core.InspectionTest.Braketest;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System.Linq;

namespace TelroZa.Core.ViewModels
{
    public class X010ButtonSettingsViewModel : ButtonSettingsViewModel , IQuickButtonsSettingsViewModel
    {
        private X010GuideKeyPad keyPadButtons;
        public X010ButtonSettingsViewModel(TSettings settings) : base(settings)
        {
            keyPadButtons = new X010GuideKeyPad();
            Buttons = keyPadButtons.X010Buttons();
            SetPageCaption("X010 _QuickButtons", true, false);
            InitQuickButtons();
        }

        private void InitQuickButtons()
        {
            // Each saved command maps to the button with that command, or null if none matches.
            // Duplicate button commands make SingleOrDefault throw. Null settings or a null list
            // leave ButtonsInGuide null.
            ButtonsInGuide = settings?.X010QuickButtons?.Select(b => Buttons.SingleOrDefault(n => n.Command == b)).ToList();
        }

        protected override void SaveQuickButtons()
        {
            // Null entries are dropped, so unmatched saved commands are gone after the next save.
            settings.X010QuickButtons = ButtonsInGuide.Where(button => button != null).Select(button => button.Command).ToList();
            settings.Save();
        }
        public override void OnDisappearing()
        {
            // Saves on every exit from the page, whether or not anything changed.
            SaveQuickButtons();
        }
    }
}

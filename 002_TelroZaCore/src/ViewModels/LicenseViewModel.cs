/*
 * Backs the license page by exposing the settings' random number and a bindable key. Its register
 * command checks the settings' license flag, then navigates to the main page when the flag is true
 * or shows an error dialog otherwise.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class LicenseViewModel : ViewModelBase
    {
        private LanguageManager languageManagerLocale;
        private long licenseKey;

        public TSettings settingslocal { get; }
        protected override string GetPageTitle() => "_License";
        public ICommand RegisterCommand { get; protected set; }
        /// <summary>
        /// Read from the settings on every get with no change notification, so a new value appears
        /// only when the binding re-reads it.
        /// </summary>
        public long LicenseRandomNo { get => settingslocal.LicenseRandomNo; }

        public long LicenseKey
        {
            get => licenseKey;
            set
            {
                // Notifies only on a real change, so re-setting the same key triggers no binding
                // update.
                if (value != licenseKey)
                {
                    licenseKey = value;
                    OnPropertyChanged(nameof(LicenseKey));
                }
            }
        }

        public LicenseViewModel(TSettings settings, LanguageManager languageManager)
        {
            this.settingslocal = settings;
            this.languageManagerLocale = languageManager;

            this.RegisterCommand = new RelayCommand(RegisterClicked);
        }

        private void RegisterClicked()
        {
            // Tests the settings flag, not LicenseKey, and any value other than true takes the
            // error branch.
            if (settingslocal.ValidLicense == true)
            {
                LocatorService.Navigation.Navigate<MainPageViewModel>(null);
            }
            else
            {
                Translate("_OK");
                DialogMessageService.ShowAsync("Fejl", "Forkert licens nøgle", new[] { "OK" });
            }
        }
    }
}

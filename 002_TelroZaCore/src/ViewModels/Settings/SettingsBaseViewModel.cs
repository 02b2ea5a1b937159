/*
 * Common base for settings pages: holds the shared TSettings and an optional communication host,
 * both fixed at construction, and sets a default page title that subclasses replace once this
 * constructor has run. Its OnAppearing does nothing.
 */
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels.Settings
{
    public class SettingsBaseViewModel : ViewModelBase
    {
        private ICommunicationHost commHost;
        private TSettings settings;

        protected ICommunicationHost CommHost
        {
            get { return commHost; }
        }
        public TSettings Settings
        {
            get { return settings; }
        }

        public SettingsBaseViewModel(TSettings settings, ICommunicationHost commHost = null)
        {
            this.settings = settings;
            this.commHost = commHost;
            PageTitle = "_Settings";
        }

        public override async void OnAppearing()
        {

        }

    }
}

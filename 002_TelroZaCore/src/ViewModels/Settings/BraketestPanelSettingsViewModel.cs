using TelroZa.Core.Interfaces;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels.Settings
{
    /// <summary>
    /// Chooses which panels the brake test page shows. Opened from the brake test page with its
    /// current panel configuration; each choice is stored in the settings as it is made.
    /// </summary>
    public class BraketestPanelSettingsViewModel : SettingsBaseViewModel
    {
        /// <summary>
        /// The panels the brake test page showed when this page was opened.
        /// </summary>
        public BraketestPanelConfiguration PanelConfiguration { get; }

        public bool ShowChart
        {
            get => Settings.BraketestShowChart;
            set { Settings.BraketestShowChart = value; OnPropertyChanged(nameof(ShowChart)); }
        }

        public bool ShowDisplay
        {
            get => Settings.BraketestShowDisplay;
            set { Settings.BraketestShowDisplay = value; OnPropertyChanged(nameof(ShowDisplay)); }
        }

        public bool ShowInput
        {
            get => Settings.BraketestShowInput;
            set { Settings.BraketestShowInput = value; OnPropertyChanged(nameof(ShowInput)); }
        }

        public bool ShowRemote
        {
            get => Settings.BraketestShowRemote;
            set { Settings.BraketestShowRemote = value; OnPropertyChanged(nameof(ShowRemote)); }
        }

        public bool ShowSideslip
        {
            get => Settings.BraketestShowSideslip;
            set { Settings.BraketestShowSideslip = value; OnPropertyChanged(nameof(ShowSideslip)); }
        }

        public bool ShowSuspension
        {
            get => Settings.BraketestShowSuspension;
            set { Settings.BraketestShowSuspension = value; OnPropertyChanged(nameof(ShowSuspension)); }
        }

        public BraketestPanelSettingsViewModel(TSettings settings, NavigationParameter param = null) : base(settings)
        {
            if (param?.Param is BraketestPanelConfiguration configuration)
            {
                PanelConfiguration = configuration;
            }
            PageTitle = "_Panels";
        }
    }
}

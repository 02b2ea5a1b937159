using TelroZa.Core.Models;
using TelroZa.Core.Settings;

namespace TelroZa.Core.ViewModels.Settings
{
    /// <summary>
    /// The user-defined print fields of the brake test report. Opened from the print page with its
    /// fields; the two switches are stored in the settings and copied to those fields at once.
    /// </summary>
    public class BraketestPrintUDFSettingsViewModel : SettingsBaseViewModel
    {
        /// <summary>
        /// The print page's fields, edited in place; null when the page was opened without them.
        /// </summary>
        public UserDefinedPrintFields Fields { get; }

        public bool TranslatePrintToEnglish
        {
            get => Settings.TranslatePrintToEnglish;
            set
            {
                Settings.TranslatePrintToEnglish = value;
                if (Fields != null)
                {
                    Fields.Translate = value;
                }
                OnPropertyChanged(nameof(TranslatePrintToEnglish));
            }
        }

        public bool UseX200DirectPrintFields
        {
            get => Settings.UseX200DirectPrintFields;
            set
            {
                Settings.UseX200DirectPrintFields = value;
                if (Fields != null)
                {
                    Fields.Active = value;
                }
                OnPropertyChanged(nameof(UseX200DirectPrintFields));
            }
        }

        public BraketestPrintUDFSettingsViewModel(TSettings settings, NavigationParameter param = null) : base(settings)
        {
            Fields = param?.Param as UserDefinedPrintFields;
            PageTitle = "_PrintFields";
        }
    }
}

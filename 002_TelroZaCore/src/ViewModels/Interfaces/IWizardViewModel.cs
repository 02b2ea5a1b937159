/*
 * Wizard contract that steps through WizardModel controls with next and previous commands and
 * their enabled flags; it does not extend IViewModelBase.
 */
using TelroZa.Core.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IWizardViewModel
    {
        bool IsNextEnabled { get; }
        bool IsPrevEnabled { get; }
        ICommand NextCommand { get; }
        ICommand PrevCommand { get; }
        WizardModel SelectedItem { get; set; }
        ObservableCollection<WizardModel> UserControls { get; }
    }
}

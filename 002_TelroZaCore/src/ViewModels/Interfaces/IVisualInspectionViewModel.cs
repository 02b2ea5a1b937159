/*
 * Visual inspection screen contract: a navigation stack of elements and a selectable list back the
 * view, SwitchView toggles between view modes, and commands add, switch, show results and save.
 * Initialization runs asynchronously from an ITAppControl.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.VisualInspection;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IVisualInspectionViewModel : IViewModelBase
    {
        ICommand AddCommand { get; }
        string AddText { get; }
        bool AreCommandsDisplayed { get; }
        bool HasChanges { get; }
        ObservableCollection<VisualInspectionElement> NavigationStack { get; }
        /// <summary>
        /// Handler method exposed on the contract; it takes the VisualInspectionElement whose level
        /// changed.
        /// </summary>
        void viStack_OnElementLevelChanged(VisualInspectionElement viElement);
        string ResultText { get; }
        ICommand SaveAndExitCommand { get; }
        string SaveAndExitText { get; }
        VisualInspectionElement SelectedVIElement { get; set; }
        ICommand ShowResultsCommand { get; }
        ICommand SwitchCommand { get; }
        string SwitchViewModeText { get; }
        string TextHeader { get; }
        bool VisualInspectionItemDisplayed { get; }
        ObservableCollectionItems<VisualInspectionElement> VisualInspectionMList { get; set; }
        bool VisualInspectionTemplateDisplayed { get; }
        string VisualInspectionText { get; }

        void ActivateItem(VisualInspectionElement viSelectedItem);
        /// <summary>
        /// Returns a bool, unlike the void exit-with-warning methods on the fault and field
        /// contracts.
        /// </summary>
        bool ExitVIWithWarning();
        Task InitializeViewModelAsync(ITAppControl appcontrol);
        void RefreshVisualInspectionItemList();
        void SwitchView();
        void PageExit();
    }
}

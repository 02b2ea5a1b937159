/*
 * Contract for the visual inspection fault editor. The user picks a fault and a reason, may enter
 * a measurement and comments, and marks possible location items by string ID. Visibility flags
 * decide which sections show, and commands cover save, delete and cancel.
 */
using TelroZa.Core.Models;
using TelroZa.Core.VisualInspection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IVIFaultViewModel : IViewModelBase
    {
        ICommand CancelCommand { get; }
        string CancelText { get; }
        bool CanSave { get; }
        string Comments { get; set; }
        string CommentsTitle { get; }
        ICommand DeleteCommand { get; }
        string DeleteText { get; }
        string FieldDescription { get; }
        string FieldTitle { get; }
        bool HasChanges { get; }
        bool IsCommentsSectionVisible { get; }
        bool IsFieldSectionVisible { get; }
        bool IsLocationSectionVisible { get; }
        bool IsSectionPossibleLocationGroupsVisible { get; }
        bool IsSectionPossibleLocationItemsVisible { get; }
        string LocationTitle { get; }
        string Measurement { get; set; }
        /// <summary>
        /// Holds elements of the same type as IVisualInspectionViewModel.NavigationStack.
        /// </summary>
        ObservableCollection<VisualInspectionElement> NavigationStack { get; }
        List<FAULTS> PossibleFaults { get; }
        List<VisualInspectionLocationGroup> PossibleLocationGroups { get; }
        string ReasonsTitle { get; }
        ICommand SaveAndExitCommand { get; }
        string SaveText { get; }
        FAULTS SelectedFault { get; set; }
        REASON SelectedReason { get; set; }
        string Title { get; set; }
        string UnitName { get; }
        string VisualInspectionText { get; }
        /// <summary>
        /// Two exit paths: ExitFaultWithWarning returns nothing, while ExitAfterWarning can be
        /// awaited and yields a bool.
        /// </summary>
        void ExitFaultWithWarning();
        Task<bool> ExitAfterWarning();
        /// <summary>
        /// Takes an untyped parameter, so each implementation must handle whatever object the
        /// caller passes.
        /// </summary>
        void InitializeViewModel(object loadingParameter);
        bool IsPossibleLocationItemSelected(string possibleLocationItemID);
        bool IsPossibleLocationItemVisible(string possibleLocationItemID);
        Task SaveFault();
        void SetPossibleLocationItem(string possibleLocationItemID, bool value);
    }
}

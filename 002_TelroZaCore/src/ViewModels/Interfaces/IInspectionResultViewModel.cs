/*
 * Contract for the inspection result screen. Paired list and index properties hold the chosen
 * result and terms-of-use entries, commands expose finalizing and save-and-exit, and the view
 * model also carries a dispatcher and raw signature bytes.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IInspectionResultViewModel : IViewModelBase
    {
        void FinalizeTest();
        int ResultListIndex { get; set; }
        void RequestInspectionWarning();
        string InspectionWarning { get; set; }
        string ResultText { get; set; }
        int Severity { get; set; }
        bool AllowFinalize { get; set; }
        ObservableCollection<FieldTypeItems> ResultsList { get; set; }
        /// <summary>
        /// Asynchronous save that reports its outcome as a bool.
        /// </summary>
        Task<bool> SaveResult();
        ObservableCollection<FieldTypeItems> TermsOfUseList { get; set; }
        int TermsOfUseListIndex { get; set; }
        ICoreDispatcher CoreDispatcher { get; set; }
        byte[] SignatureBytes { get; set; }
        ICommand FinalizeCommand { get; }
        ICommand SaveAndExitCommand { get; }
    }
}

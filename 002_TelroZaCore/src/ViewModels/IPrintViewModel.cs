/*
 * Exposes print state to a view: whether it is ready, the report type, user-defined print fields
 * and an OK command.
 */
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;
using System.ComponentModel;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public interface IPrintViewModel: IViewModelBase, IViewModel, INotifyPropertyChanged
    {
        bool IsReady { get; }
        ReportType reportType { get; }
        UserDefinedPrintFields Fields { get; }
        ICommand OKCommand { get; }
    }
}

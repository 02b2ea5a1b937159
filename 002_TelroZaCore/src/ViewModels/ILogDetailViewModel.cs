/*
 * Exposes the selected log entry to a detail view, with property change notification.
 */
using TelroZa.Core.Models;
using TelroZa.Core.ViewModels.Interfaces;
using System.ComponentModel;

namespace TelroZa.Core.ViewModels
{
    public interface ILogDetailViewModel : IViewModel, INotifyPropertyChanged
    {
        ILog SelectedLogItem { get; }
    }
}

/*
 * Root view model contract: change notification, the last navigation action and a typed SetState
 * callback.
 */
using System;
using System.ComponentModel;

namespace TelroZa.Core.ViewModels.Interfaces
{
    public interface IViewModel : INotifyPropertyChanged
    {
        NavigatorAction LastAction { get; set; }
        void SetState<T>(Action<T> action) where T : class, IViewModel;
    }
}

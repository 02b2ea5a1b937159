using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// Property-change plumbing shared by the view models and the small bindable items.
    /// </summary>
    public class NotifyPropertyBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument the caller's name is raised. A null name tells bindings that every
        /// property may have changed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            if (propertyNames == null)
                return;

            foreach (var name in propertyNames)
                OnPropertyChanged(name);
        }

        /// <summary>
        /// Stores the value and raises propertyName, then each name in alsoNotify, only when the
        /// value differs by the default comparer. Lists compare by reference, so assigning a new
        /// list with the same items still raises.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null, params string[] alsoNotify)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(alsoNotify);
            return true;
        }
    }
}

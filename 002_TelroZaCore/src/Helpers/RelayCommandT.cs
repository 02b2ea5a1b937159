using System;

namespace TelroZa.Core.Helpers
{
    /// <summary>
    /// A RelayCommand whose action takes the command parameter as a T. It derives from
    /// RelayCommand, so it can be stored in properties of that type.
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        readonly Action<T> execute;

        public RelayCommand(Action<T> execute) : this(execute, (Func<T, bool>)null)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            if (canExecute != null)
                this.canExecuteParam = parameter => canExecute(ToParameter(parameter));
        }

        public RelayCommand(Action<T> execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            if (canExecute != null)
                this.canExecute = canExecute;
        }

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute(ToParameter(parameter));
        }

        /// <summary>
        /// A null parameter gives default(T); a parameter of another type (a string from XAML,
        /// for example) is converted to T.
        /// </summary>
        private static T ToParameter(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T value)
                return value;
            return (T)Convert.ChangeType(parameter, typeof(T));
        }
    }
}

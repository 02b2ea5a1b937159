/*
 * Wraps a parameterless action as an ICommand whose availability comes from an optional predicate,
 * with or without the command parameter.
 */
using System;
using System.Windows.Input;

namespace TelroZa.Core.Helpers
{
	public class RelayCommand : ICommand
	{
		readonly Action _execute;

		protected Func<bool> canExecute = null;
		protected Func<object, bool> canExecuteParam = null;

		protected RelayCommand()
		{
		}

		public RelayCommand(Action execute, Func<object, bool> canExecute)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
			if (canExecute != null)
				this.canExecuteParam = canExecute;
		}

		public RelayCommand(Action execute, Func<bool> canExecute = null)
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
			if (canExecute != null)
				this.canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged;
		/// <summary>
		/// Call this after a predicate's inputs change so that subscribers query CanExecute again.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			var textchanged = CanExecuteChanged;
			textchanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The parameter-taking predicate is used if it is set. With neither predicate, the command
		/// is always enabled.
		/// </summary>
		public bool CanExecute(object parameter) => this.canExecuteParam != null ? canExecuteParam(parameter) : this.canExecute == null || this.canExecute();

		public virtual void Execute(object parameter)
		{
			// The parameter is passed only to the predicate, because the action itself takes none.
			if (CanExecute(parameter))
			{
				_execute();
			}
		}
	}
}

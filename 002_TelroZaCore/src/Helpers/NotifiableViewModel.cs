/*
 * Raises INotifyPropertyChanged events for derived view models. SetProperty stores a value only
 * when it differs from the field, then raises the event for that property and for any extra names
 * given. Lists are compared item by item; other values use the type's default equality comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelroZa.Core.Helpers
{
	public abstract class NotifiableViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}

		protected void OnPropertyChanged(params string[] names)
		{
			foreach (var name in names)
				NotifyPropertyChanged(name);
		}

		/// <summary>
		/// The int argument is never read. The call forwards with no extra names.
		/// </summary>
		protected bool SetProperty<T>(ref T field, T value, int dummy, [CallerMemberName] string name = "") =>
			SetProperty<T>(ref field, value, name, Array.Empty<string>());

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = "", params string[] props)
		{
			bool isDifferent = false;

			if (field is not null && value is not null && value is IList)
			{
				var list1 = (IList)field;
				var list2 = (IList)value;

				isDifferent = list1.Count != list2.Count;

				if (!isDifferent)
				{
					for (var i = 0; i < list1.Count; i++)
					{
						// The items are typed object here, so != compares references. A list
						// holding the same instances in the same order counts as unchanged.
						isDifferent = list1[i] != list2[i];
						if (isDifferent)
							break;
					}
				}
			}
			else
				isDifferent = !EqualityComparer<T>.Default.Equals(field, value);

			if (isDifferent)
			{
				field = value;
				if (name != "")
					OnPropertyChanged(name);
				OnPropertyChanged(props);
				return true;
			}

			return false;
		}
	}
}

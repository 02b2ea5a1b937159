/*
 * Holds the log list and the selection shared by the log view models, and raises a change
 * notification whenever either one is replaced.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using TelroZa.Core.Helpers;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace TelroZa.Core.ViewModels
{
	public class LogViewModelBase : ViewModelBase, ILogDetailViewModel
	{
		#region members

		protected bool isJustSelected;
		protected IEnumerable<CommLogEntry> CommLogEntryList;

		ObservableCollection<ILog> logEntries = new ObservableCollection<ILog>();
		public ObservableCollection<ILog> LogEntries 
		{
			get { return logEntries; }
			set 
			{ 
				logEntries = value;
				OnPropertyChanged("LogEntries");
			}
		}

		ILog selectedLogItem;
		public ILog SelectedLogItem
		{ 
			get {  return selectedLogItem; }
			// Records whether this assignment changed the selection, which the item-tapped command
			// reads to tell a fresh selection from a repeat tap.
			set { isJustSelected = SetProperty(ref selectedLogItem, value); }
		}

		#endregion members


	}
}

/*
 * Drives a paged view of communication log entries. Load asks the data service for a count that
 * grows by 25 per batch and rebuilds LogEntries, and ItemAppearing asks for the next batch when a
 * shown item nears the end of the list. Delete and share go through dialog actions that call the
 * data service and then reload, or serialize the fetched entries to JSON for the share service. A
 * shared loading flag makes overlapping loads return at once. Viewing details is gated by
 * comparing Password with digits derived from a per-instance random number shown as ValidationKey.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace TelroZa.Core.ViewModels
{
	public class LogViewModel : LogViewModelBase
	{
		#region members

		readonly IDataService dataService;
		readonly IDialogMessageService dialogMessageService;
		readonly INavigationService navigationService;
		readonly IStorageService storageService;
		ILog selectedLogItem;
		TSettings settings;
		IShareService shareService;
		bool isViewLogDetailAllowed;
		uint randomNo;
		private string password = "";
		int currentLogEntryCount;
		/// <summary>
		/// Batch size: the first load asks for 25 entries and each further page adds 25, so the
		/// counts go 25, 50, 75.
		/// </summary>
		int incrementBufferCount = 25;

		public ICommand DeleteLogCommand { get; }
		public ICommand ShareLogCommand { get; }
		public RelayCommand ItemTappedCommand { get; }
		public ICommand RefreshCommand { get; }
		public ICommand VerifyLicensedToViewLogCommand { get; }

		#endregion members

		#region constructor

		public LogViewModel(IDataService dataService, IDialogMessageService dialogMessageService, INavigationService navigationService, TSettings settings, IStorageService storageService, IShareService shareService)
		{
			this.dataService = dataService;
			this.dialogMessageService = dialogMessageService;
			this.navigationService = navigationService;
			this.settings = settings;
			this.storageService = storageService;
			this.shareService = shareService;
			DeleteLogCommand = new RelayCommand(ExecuteDeleteLogCommand, () => { return true; });
			ShareLogCommand = new RelayCommand(ExecuteShareLogCommand, () => { return true; });
			ItemTappedCommand = new RelayCommand<object>(ExecuteItemTappedCommand, () => { return true; });
			RefreshCommand = new RelayCommand(ExecuteRefreshCommand);
			VerifyLicensedToViewLogCommand = new RelayCommand(ExecuteVerifyLicensedToViewLogCommand);
			SetPageCaption("");
			
		}

		#endregion constructor

		public void ItemAppearing(ILog item)
		{
			// Loads more once the item is within 25 places of the end. For example, an item at
			// index 80 of 100 gives 105 > 100. Paging stops once a load adds nothing, because
			// fullyLoaded is then set.
			if(!fullyLoaded && (LogEntries.IndexOf(item) + incrementBufferCount)>LogEntries.Count)
			{
				Load(incrementBufferCount);
			}
		}

		#region Commands

		private async void ExecuteDeleteLogCommand()
		{
			if(SelectedLogItem != null)
			{
				var actions = new Dictionary<string, Action>();
				// Passes the selected entry's timestamp to the delete call, then reloads from a
				// single batch, since Load() resets the count.
				actions.Add("_OK", new Action(async () =>
				{
					await dataService.DeleteCommunicationLog(SelectedLogItem.LogDateTime);
					await Load();
				}));
				actions.Add("_Cancel", new Action(() => { }));
				await dialogMessageService.ShowAsync("_Delete " + PageTitle, "Delete log entries prior to timestamp of selected entry?", actions);
			}
			else
			{
				await dialogMessageService.ShowAsync(Translate("_Delete ") + PageTitle, "Select the earliest entry to remain after log deletion");
			}
		}
		
		private async void ExecuteShareLogCommand()
		{
			var actions = new Dictionary<string, Action>();
			// Each choice passes a start date, and only entries dated after midnight of that date
			// are loaded and shared.
			actions.Add("of today", new Action(async () =>
			{
				await LoadAndShare(DateTime.Today);
			}));
			actions.Add("since yesterday", new Action(async () =>
			{
				await LoadAndShare(DateTime.Today.AddDays(-1));
			}));
			actions.Add("Cancel", new Action(() => { }));

			await dialogMessageService.ShowAsync("_Share " + PageTitle, "Share log entries..", actions);

		}

		private async Task LoadAndShare(DateTime datetime)
        {
			await Load(datetime);

			// Serializes CommLogEntryList, which Load has just replaced with the date-filtered
			// entries; if Load returned early because another load was running, the previous list
			// is shared instead.
			var text = JsonConvert.SerializeObject(CommLogEntryList, Formatting.Indented);
			shareService.SendTextAttachment(text, new ShareOptions("JALRERIX TelroZa communication log", "TelroZa.log", "", "", ShareFileType.Log));
		}

		private void ExecuteItemTappedCommand(object p)
		{
			// isJustSelected holds what SetProperty returned when SelectedLogItem was last set. A
			// tap that changed the selection only clears the flag, and a later tap opens the
			// detail page.
			if (!isJustSelected)
			{
			    DisplayDetailPage();
			}
			else
			{ 
				isJustSelected = false;
			}
		}

		private void ExecuteVerifyLicensedToViewLogCommand()
		{
			// Casting to long before multiplying keeps the product from overflowing. Six
			// characters starting at the fourth character of its decimal text must equal Password.
			long productResult = (long)randomNo * 87762214;
			IsViewLogDetailAllowed = productResult.ToString().Substring(3, 6) == Password;
		}

		#endregion Commands

		#region public methods and properties

		public bool IsViewLogDetailAllowed
		{
			get { return isViewLogDetailAllowed; }
			set { SetProperty(ref isViewLogDetailAllowed, value); }
		}

		uint RandomNo
		{
			get
			{
				// Drawn lazily, with 0 meaning not yet drawn; Next(100000, 999999) yields
				// six-digit values from 100000 to 999998.
				if(randomNo == 0)
				{
					Random r = new Random();
					randomNo = (uint) r.Next(100000, 999999);
				}
				return randomNo;
			}
		}

		public string ValidationKey
		{
			get 
			{ 
				// This is the same lazy draw as RandomNo, so whichever is read first fixes the
				// number for this view model's lifetime.
				if(randomNo == 0)
				{
					Random r = new Random();
					randomNo = (uint) r.Next(100000, 999999); 
				}

				return randomNo.ToString();
			}

		}

		public string Password
		{
			get { return password; }
			set { SetProperty(ref password, value); }
		}

		public override void OnAppearing()
		{
			if(LastAction == Interfaces.NavigatorAction.push)
			{
				// Load is not awaited, so the check below sees the entries from before this load,
				// and Load clears SelectedLogItem when it finishes.
				Task.Run(async () =>
				{
					await Load();
				});
				if(LogEntries.Count > 0)
				{
					SelectedLogItem = LogEntries[0];
				}
			}
		}

		public override void OnDisappearing()
		{
		}

		bool loading;
		bool fullyLoaded;

		private async Task Load(int addCount = 0)
		{
			// This guard is shared by both Load overloads, so a call made while another is running
			// returns at once.
			if(loading)
			{
				return;
			}
			loading = true;

			// An addCount of 0 restarts at one batch; otherwise the count grows, for example from
			// 25 to 50 after one ItemAppearing.
			if(addCount == 0)
			{
				currentLogEntryCount = incrementBufferCount;
			}
			else
			{
				currentLogEntryCount += addCount;
			}

			var items = await dataService.GetTelroZaListAsync<CommLogEntry>(null, x=> x.ID, currentLogEntryCount);
			CommLogEntryList = items;
			SelectedLogItem = null;
			int existingNumberLogEntries = 0;
			if(LogEntries != null)
			{
				existingNumberLogEntries = LogEntries.Count;
			}

			LogEntries = new ObservableCollection<ILog>(CommLogEntryList);
			// If the list did not grow, paging stops. For example, 25 returns 25, then a request
			// for 50 returns 37, then a request for 75 returns 37 again, which sets fullyLoaded.
			fullyLoaded = existingNumberLogEntries == LogEntries.Count;
			// Ends the refresh indicator that ExecuteRefreshCommand turned on.
			Refreshing = false;
			loading = false;
		}

		private async Task Load(DateTime date)
		{
			if(loading)
			{
				return;
			}
			loading = true;

			var items = await dataService.GetTelroZaListAsync<CommLogEntry>(x => x.LogDateTime>date.Date);
			CommLogEntryList = items;
			SelectedLogItem = null;
			LogEntries = new ObservableCollection<ILog>(CommLogEntryList);
			Refreshing = false;
			loading = false;
		}

		public void DisplayDetailPage()
		{
			// Only phones navigate to a separate detail page.
			if((CoreControl.appControl.Device == Core.AppControl.DeviceType.Phone))
			{ 
				navigationService.Navigate<ILogDetailViewModel>();
			}
		}

		bool refreshing;
		public bool Refreshing
		{ 
			get { return refreshing; }
			set { SetProperty(ref refreshing, value); }
		}

		public async void ExecuteRefreshCommand()
		{
			// A refresh loads one more batch rather than restarting, and it is ignored while an
			// earlier refresh is still marked as running.
			if (!Refreshing)
			{
				Refreshing = true;
				await Load(incrementBufferCount);
			}
		}

		#endregion public methods and properties
	}
}

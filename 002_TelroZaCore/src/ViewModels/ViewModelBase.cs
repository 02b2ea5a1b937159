using SQLite;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels.Interfaces;

namespace TelroZa.Core.ViewModels
{
    /// <summary>
    /// Base of the screens and of the bindable items built on them: title, life cycle, change
    /// tracking and closing. Visual inspection elements derived from it are stored through
    /// sqlite-net, which maps every public read-write property, so those carry [Ignore].
    /// </summary>
    public abstract class ViewModelBase : NotifyPropertyBaseClass, IViewModelBase, IChangeTracking
    {
        private string pageTitle;
        private bool isChanged;
        private bool isEditable;
        private int translation;
        private string rawData;
        private bool showVehicle;

        /// <summary>
        /// Application names used as page titles by screens that show the application itself.
        /// </summary>
        public static string FullAppName { get; set; } = "JALRERIX TelroZa";
        public static string ShortAppName { get; set; } = "TelroZa";

        /// <summary>
        /// Closing goes back one page unless a screen sets its own action.
        /// </summary>
        protected ViewModelBase()
        {
            CloseAction = () =>
            {
                LocatorService.Navigation.GoBack();
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// The application's control object; the same instance as CoreControl.appControl.
        /// </summary>
        [Ignore]
        public CoreControl AppControl => CoreControl.appControl;

        protected IDialogMessageService DialogMessageService => LocatorService.DialogMessage;

        #region IViewModelBase

        [Ignore]
        public NavigatorAction LastAction { get; set; }

        [Ignore]
        public OnSuccesEvent OnSucces { get; set; }

        [Ignore]
        public OnExceptionEventHandler OnException { get; set; }

        [Ignore]
        public Func<Task> CloseAction { get; set; }

        /// <summary>
        /// A dummy value; raising it makes bindings that translate a fixed text read it again.
        /// </summary>
        [Ignore]
        public int Translation
        {
            get => translation;
            set => SetProperty(ref translation, value);
        }

        [Ignore]
        public string VehicleMake => CoreControl.appControl?.Queue?.CurrentQueueObject?.Make ?? string.Empty;

        [Ignore]
        public string VehicleSubTitle => CoreControl.appControl?.VehicleSubTitle ?? string.Empty;

        /// <summary>
        /// The caption set by the screen; when none is set, the one GetPageTitle gives.
        /// </summary>
        [Ignore]
        public string PageTitle
        {
            get => string.IsNullOrEmpty(pageTitle) ? GetPageTitle() : pageTitle;
            set => SetProperty(ref pageTitle, value, nameof(PageTitle), nameof(FullPageTitle));
        }

        /// <summary>
        /// The translated caption, followed by the vehicle when the screen asked for it through
        /// SetPageCaption.
        /// </summary>
        [Ignore]
        public string FullPageTitle
        {
            get
            {
                var title = Translate(PageTitle ?? string.Empty);
                if (showVehicle && !string.IsNullOrEmpty(VehicleSubTitle))
                {
                    title = string.IsNullOrEmpty(title) ? VehicleSubTitle : title + " " + VehicleSubTitle;
                }
                return title;
            }
        }

        [Ignore]
        public ObservableCollection<string> Log { get; } = new ObservableCollection<string>();

        [Ignore]
        public string RawData
        {
            get => rawData;
            set => SetProperty(ref rawData, value);
        }

        public void AddLogEntry(string entry)
        {
            Log.Add(entry);
        }

        public virtual Task PageLoaded()
        {
            return Task.CompletedTask;
        }

        public virtual void ExitWithWarning()
        {
            CloseAction?.Invoke();
        }

        public virtual void SaveOrExitDialog()
        {
            ExitWithWarning();
        }

        /// <summary>
        /// Saves first when the screen asks for it. Returns false, so the back navigation goes
        /// ahead.
        /// </summary>
        public virtual bool OnBackButtonPressed()
        {
            if (SaveImmediatelyOnBackButton)
                Save();
            return false;
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Runs the action on this view model when it is a T; otherwise nothing happens.
        /// </summary>
        public void SetState<T>(Action<T> action) where T : class, IViewModel
        {
            if (this is T viewModel)
                action?.Invoke(viewModel);
        }

        #endregion

        #region IChangeTracking

        [Ignore]
        public bool IsChanged
        {
            get => isChanged;
            set => SetProperty(ref isChanged, value);
        }

        public virtual void AcceptChanges()
        {
            IsChanged = false;
        }

        /// <summary>
        /// Subscribed to PropertyChanged (its own or an item's): any change other than IsChanged
        /// marks the object changed.
        /// </summary>
        protected void OnNotifiedOfPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName != nameof(IsChanged))
                IsChanged = true;
        }

        #endregion

        [Ignore]
        public bool IsEditable
        {
            get => isEditable;
            set => SetProperty(ref isEditable, value);
        }

        /// <summary>
        /// Set by a popup screen; a view shows the page without navigation bar when true.
        /// </summary>
        [Ignore]
        public bool IsPopup { get; private set; }

        [Ignore]
        public bool SaveImmediatelyOnBackButton { get; set; }

        /// <summary>
        /// The answer of the last confirmation dialog shown for this screen.
        /// </summary>
        [Ignore]
        public bool lastDialogResult { get; set; }

        public static string Translate(string key, string defaultText = null)
        {
            return LanguageManager.Translate(key, defaultText);
        }

        /// <summary>
        /// Sets the caption. A popup is shown without navigation bar; showVehicle adds the
        /// current vehicle to FullPageTitle.
        /// </summary>
        public void SetPageCaption(string caption, bool isPopup = false, bool showVehicle = false)
        {
            IsPopup = isPopup;
            this.showVehicle = showVehicle;
            PageTitle = caption;
            OnPropertyChanged(nameof(IsPopup), nameof(FullPageTitle));
        }

        /// <summary>
        /// The caption used when the screen sets none.
        /// </summary>
        protected virtual string GetPageTitle()
        {
            return string.Empty;
        }

        public virtual void OnSleep()
        {
        }

        public virtual void Save()
        {
        }

        public virtual Task StartTest()
        {
            return Task.CompletedTask;
        }

        public virtual Task CancelTest()
        {
            return Task.CompletedTask;
        }

        protected virtual bool TestInProgress()
        {
            return false;
        }

        public void DoOnSucces()
        {
            OnSucces?.Invoke();
        }

        public void DoOnException(Exception e)
        {
            OnException?.Invoke(this, e);
        }
    }
}

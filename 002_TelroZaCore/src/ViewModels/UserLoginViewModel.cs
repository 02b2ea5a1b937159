/*
 * Logs an operator in: the user picks an entry from the application's user list and enters a
 * password that is compared with the stored one. On success it sets the current operator and saves
 * the operator ID to settings, saving the password only when a debugger is attached. In multi-lane
 * mode it also records the chosen logon lane or zone before running the success action and
 * closing. The lane picker shows lane names followed by zone names. One index into that combined
 * list maps to the 1-based Settings.Lane or Settings.Zone, where 0 means unset. The constructor
 * preselects the last saved operator.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class UserLoginViewModel : ViewModelBase, IUserLoginViewModel
    {
        private const string KEY_OPERATOR_ID = "OperatorID";
        private const string KEY_OPERATOR_PASSWORD = "OperatorPassword";

        private IDataService _dataService;
        private readonly INavigationService _inavigationService;
        private bool _passInvalid;
        private string _password;
        private Operator _selectedUser;
        private int _userIndex;

        protected TSettings Settings => AppControl.Settings;

        public ICommand LoginCommand { get; }
        public ICommand CancelCommand { get; }

        public string Password
        {
            get => _password;
            // Also raises IsLoginEnabled, because the button state depends on the password text.
            set => SetProperty(ref _password, value, nameof(IsLoginEnabled), nameof(Password));
        }

        public Operator SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (_selectedUser == value) return;
                _selectedUser = value;
                // Choosing a user clears the password field, or fills in that user's stored
                // password while a debugger is attached.
                Password = Debugger.IsAttached && SelectedUser != null ? SelectedUser.UserPassword : "";
                OnPropertyChanged(nameof(SelectedUser), nameof(IsLoginEnabled));
            }
        }

        public IEnumerable<Operator> UserList => AppControl.UserList;

        public int UserIndex
        {
            get => _userIndex;
            set => SetProperty(ref _userIndex, value);
        }

        public bool IsPasswordInvalid
        {
            get => _passInvalid;

            set => SetProperty(ref _passInvalid, value);
        }

        /// <summary>
        /// A blank password enables login only when the selected user has no password, or when no
        /// user is selected. Any non-blank text enables it.
        /// </summary>
        public bool IsLoginEnabled {
            get
            {
                if (string.IsNullOrWhiteSpace(Password))
                {
                    return !(SelectedUser?.HasPassword ?? false);
                }
                return true;
            }
        }

        public string InvalidPasswordText => Translate("_InvalidPassword!");

        #region multilane
        private ObservableCollection<String> lanes = new ObservableCollection<String>();
        /// <summary>
        /// Filled lazily and rebuilt on every read while it is still empty. Lane names come first,
        /// from LaneList or else from settings, followed by zone names. The Lane property depends
        /// on that order.
        /// </summary>
        public ObservableCollection<String> Lanes
        {
            get
            {
                if (lanes.Count == 0)
                {
                    lanes = new ObservableCollection<String>();
                    if (AppControl.LaneList != null)
                    {
                        foreach (Lane su in AppControl.LaneList)
                        {
                            lanes.Add(su.Name);
                        }
                    }
                    else
                    {
                        foreach (String s in Settings.Lanes)
                        {
                            lanes.Add(s);
                        }
                    }
                    if (AppControl.ZoneList != null)
                    {
                        foreach (Zone z in AppControl.ZoneList)
                        {
                            lanes.Add(z.Name);
                        }
                    }
                }
                return lanes;
            }
        }
        /// <summary>
        /// Maps the settings to a list index: Lane n gives n-1. Zone n gives the lane count plus
        /// n-1, so with 3 lanes, Zone 2 gives index 4. With neither set the index is 0.
        /// </summary>
        public Int32 Lane
        {
            get
            {
                if (Settings.Lane > 0)
                {
                    return Settings.Lane - 1;
                }
                else if (Settings.Zone > 0 && AppControl.ZoneList?.Any() == true && AppControl.LaneList != null)
                {
                    return AppControl.LaneList.Count() + Settings.Zone - 1;
                }
                    return 0;
            }
            set
            {
                // Checks against the lanes field, so Lanes must have been read first, or any value
                // throws while the list is empty.
                if (value >= lanes.Count)
                {
                    throw new System.NotSupportedException($"Invalid lane number: {value}");
                }
                // Inverse of the getter: with 3 lanes, index 4 clears Lane and sets Zone to 4-3+1
                // = 2. Without a LaneList every index is treated as a lane.
                if (AppControl.LaneList == null || value < AppControl.LaneList.Count())
                {
                    Settings.Lane = value + 1;
                    Settings.Zone = 0;
                }
                else
                {
                    Settings.Lane = 0;
                    Settings.Zone = value - AppControl.LaneList.Count() + 1;
                }
            }
        }

        public void SetLogOnLane()
        {
            // Writing the current index back rewrites Lane or Zone and zeroes the other one. It
            // also throws if the index is outside the list.
            Lane = Lane;

            if (AppControl.LaneList != null)
            {
                // The chosen entry is looked up by name, first among lanes and then among zones. A
                // name found in neither list throws.
                var laneText = lanes[Lane];
                Lane selectedLane = AppControl.LaneList.Where(e => e.Name == laneText).FirstOrDefault();//Keuze
                if (selectedLane != null)
                {
                    Settings.LogonZone = null;
                    Settings.LogonLane = selectedLane;
                }
                else
                {
                    Zone selectedZone = AppControl.ZoneList.Where(e => e.Name == laneText).FirstOrDefault();//Keuze
                    if (selectedZone != null)
                    {
                        Settings.LogonLane = null;
                        Settings.LogonZone = selectedZone;
                    }
                    else
                    {
                        throw new NotSupportedException("Invalid lane/zone: " + laneText);
                    }
                }
                // The communication host is told about the new logon position, and the queue is
                // then requested.
                AppControl.CommHost.UpdateConnectionStatus(true);//Verzenden naar de box
                AppControl.CommHost.RequestQueue(255, string.Empty);
            }
        }

        public String LaneName
        {
            get => Lanes == null
                ? ""
                : (Lane >= Lanes.Count ? "": Lanes[Lane]);

            // A name not in the list gives IndexOf -1, which the byte cast turns into 255, so the
            // setter throws unless Lanes holds more than 255 entries.
            set => Lane = (Byte)Lanes.IndexOf(value);
        }

        public Boolean MultiLane
        {
            get => Settings.MultiLane;
            set => Settings.MultiLane = value;
        }

        #endregion

    public UserLoginViewModel(IDataService dataService, INavigationService inavigationService)
        {
            _dataService = dataService;
            _inavigationService = inavigationService;

            CancelCommand = new RelayCommand(() => _inavigationService.GoBack());
            // Login stays disabled without a valid license, and IsPasswordInvalid starts true in
            // that case, so the invalid-password text is shown.
            LoginCommand = new RelayCommand(ExecuteLoginCommand, () => AppControl.ValidLicense);

            _passInvalid = !AppControl.ValidLicense;
            Password = "";

            FillSavedOperatorData();
        }
        
        private void ExecuteLoginCommand()
        {
            if (UserIndex < 0 || SelectedUser == null) return;

            // Login succeeds on an exact string match with the stored password.
            AppControl.UserLoggedIn = Password == SelectedUser.UserPassword;
            IsPasswordInvalid = !AppControl.UserLoggedIn;

            if (!AppControl.UserLoggedIn) return;

            // CurrentOperator must be set before the next two steps, because both read it.
            AppControl.CurrentOperator = SelectedUser;
            
            MyVar.UserGuid = AppControl.CurrentOperator.Guid;
            SaveCurrentOperator();
            
            if (Settings.MultiLane)
            {
                SetLogOnLane();
            }
            
            DoOnSucces();            
            CloseAction?.Invoke();
        }

        private Operator LoadSavedOperator()
        {
            // A missing setting leaves Value null, and Convert.ToString turns that into an empty
            // string. The returned Operator carries only the ID and password.
            TSetting sUserID = new TSetting(KEY_OPERATOR_ID, null);
            Settings.LoadSetting(sUserID);
            TSetting sUserPassword = new TSetting(KEY_OPERATOR_PASSWORD, null);
            Settings.LoadSetting(sUserPassword);

            return new Operator
            {
                Guid = Convert.ToString(sUserID.Value),
                UserPassword = Convert.ToString(sUserPassword.Value)
            };
        }

        private void RemoveSavedOperator()
        {
            Settings.RemoveSetting(KEY_OPERATOR_ID);
            Settings.RemoveSetting(KEY_OPERATOR_PASSWORD);
            Settings.Save();
        }
        
        private void SaveCurrentOperator()
        {
            // The operator ID is always saved, and the password is saved only while a debugger is
            // attached.
            Settings.SaveSetting(new TSetting(KEY_OPERATOR_ID, AppControl.CurrentOperator.Guid));

            if (Debugger.IsAttached)
            {
                Settings.SaveSetting(new TSetting(KEY_OPERATOR_PASSWORD, AppControl.CurrentOperator.UserPassword));
            }
            
            Settings.Save();
        }
        
        /// <summary>
        /// Selects the operator whose GUID matches the saved ID. If none matches, the first index
        /// is chosen with an empty password. Nothing happens when the user list is empty or null.
        /// </summary>
        private void FillSavedOperatorData()
        {
            if (UserList?.Any() != true) return;

            var savedOperator = LoadSavedOperator();
            var cachedOperator = UserList.FirstOrDefault(o => o.Guid == savedOperator.Guid);

            if (cachedOperator != null)
            {
                UserIndex = UserList.ToList().IndexOf(cachedOperator);
                SelectedUser = cachedOperator;

                if (Debugger.IsAttached)
                {
                    // This overwrites the password that the SelectedUser setter has just filled
                    // in.
                    Password = savedOperator.UserPassword;
                }
            }
            else
            {
                UserIndex = 0;
                Password = string.Empty;
            }
        }

        public void Logout()
        {
            AppControl.UserLoggedIn = false;
            AppControl.CurrentOperator = null;
            
            // While debugging, the password field is kept so that logging in again is quicker.
            if (!Debugger.IsAttached) Password = "";
        }
    }
}

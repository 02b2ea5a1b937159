/*
 * Runs an operator login screen. It keeps a bindable copy of the operator list held by the shared
 * application control, and checks the typed password against the selected operator. The
 * constructor subscribes UpdateUserList to the communication host's user-list event, fills the
 * list, then restores the last saved operator from settings. Lanes and zones share one index,
 * lanes first and zones after, stored in settings as a 1-based Lane or Zone with the other zeroed.
 * A successful login records the current operator, saves its Guid, binds a lane or zone in
 * multi-lane mode, and closes the page.
 */
using TelroZa.Core.AppControl;
using TelroZa.Core.Communication;
using TelroZa.Core.Communication.Interfaces;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Settings;
using TelroZa.Core.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Diagnostics;

namespace TelroZa.Core.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Setting keys for the last logged-in operator's Guid and, only while a debugger is
        /// attached, its password.
        /// </summary>
        private const string KEY_OPERATOR_ID = "OperatorID";
        private const string KEY_OPERATOR_PASSWORD = "OperatorPassword";

        private readonly INavigationService inavigationService;

        private bool passInvalid;
        private string password;
        private Operator selectedUser;
        private int userIndex;
        private ICommunicationHost commHost;

        public ICommand CancelCommand { get; }
        public ICommand RequestOperatorsCommand { get; }

        public string InvalidPasswordText
        {
            get
            {
                // Messages are chosen in priority order. A null Password does not equal
                // string.Empty, so it falls through to the later checks. With no operators loaded,
                // the text depends on the licence flag and gets "!" appended.
                if (Password == string.Empty) return string.Empty;
                if (IsPasswordInvalid) return Translate("_InvalidPassword");
                if (UserList?.Any() == true) return Translate("_PleaseLogon");
                return Translate(CoreControl.appControl.ValidLicense ? "_InvalidPassword" : "_AppNotLicensed") + "!";
            }
        }

        /// <summary>
        /// Login is enabled when a non-blank password is typed, or when no operator is selected or
        /// the selected one has no password.
        /// </summary>
        public bool IsLoginEnabled => string.IsNullOrWhiteSpace(Password) == false || !(SelectedUser?.HasPassword ?? false);


        public bool IsPasswordInvalid
        {
            get => passInvalid;
            set => SetProperty(ref passInvalid, value);
        }

        private ObservableCollection<string> lanes = new ObservableCollection<string>();
        public ObservableCollection<string> Lanes
        {
            get
            {
                // Built lazily and rebuilt whenever the cached collection is empty, so an empty
                // source is re-read on every access. Order defines the combined index: with lanes
                // A, B and zone Z, indices 0 and 1 are lanes and 2 is Z.
                if (lanes.Count == 0)
                {
                    lanes = new ObservableCollection<string>();

                    // start with lanes
                    if (AppControl.LaneList != null)
                    {
                        foreach (var lane in AppControl.LaneList)
                        {
                            lanes.Add(lane.Name);
                        }
                    }
                    else
                    {
                        // fallback - read lanes from settings (legacy)
                        foreach (var lane in Settings.Lanes)
                        {
                            lanes.Add(lane);
                        }
                    }

                    // add zones
                    if (AppControl.ZoneList != null)
                    {
                        foreach (var zone in AppControl.ZoneList)
                        {
                            lanes.Add(zone.Name);
                        }
                    }
                }

                return lanes;
            }
        }


        public int Lane
        {
            get
            {
                // Converts the 1-based settings into the combined index. Settings.Lane 2 gives 1.
                // Lane 0 and Zone 1 with three lanes gives 3 + 1 - 1 = 3, the first entry after
                // the lanes. Anything else gives 0.
                if (Settings.Lane > 0)
                {
                    return Settings.Lane - 1;
                }
                else
                {
                    if (Settings.Zone > 0 && AppControl.ZoneList?.Any() == true && AppControl.LaneList != null)
                    {
                        return AppControl.LaneList.Count() + Settings.Zone - 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            set
            {
                // Reads the field lanes, not the Lanes property, so values are ignored until Lanes
                // has been built, and also when not multi-lane. With three lanes, value 4 gives
                // Lane 0, Zone 2.
                if (Settings.MultiLane && value < lanes.Count)
                {
                    // if valid lane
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
        }

        public void SetLogOnLane()
        {
            // Writes the current index back through the setter, so that when multi-lane and in
            // range exactly one of Settings.Lane and Settings.Zone is non-zero.
            Lane = Lane;

            if (AppControl.LaneList != null && lanes.Count > Lane)
            {
                // The name at the index is matched against LaneList first, then ZoneList. The
                // match becomes LogonLane or LogonZone and the other is cleared. A name found in
                // neither list throws before the host calls below.
                var laneText = lanes[Lane];

                var laneCandidate = AppControl.LaneList.Where(e => e.Name == laneText).FirstOrDefault();
                if (laneCandidate != null)
                {
                    Settings.LogonZone = null;
                    Settings.LogonLane = laneCandidate;
                }
                else
                {
                    var zoneCandidate = AppControl.ZoneList.Where(e => e.Name == laneText).FirstOrDefault();
                    if (zoneCandidate != null)
                    {
                        Settings.LogonLane = null;
                        Settings.LogonZone = zoneCandidate;
                    }
                    else
                    {
                        throw new NotSupportedException("Invalid lane/zone: " + laneText);
                    }
                }

                // Reached only after a lane or zone has been bound.
                AppControl.CommHost.UpdateConnectionStatus(true);
                AppControl.CommHost.RequestQueue(255, string.Empty);
            }
        }

        public string LaneName
        {
            get
            {
                if (Lanes != null && Lane < Lanes.Count) return Lanes[Lane];
                return "";
            }
            set
            {
                // A name not in Lanes gives IndexOf -1, which the byte cast turns into 255. The
                // Lane setter then ignores it unless there are more than 255 entries.
                Lane = (byte)Lanes.IndexOf(value);
            }
        }

        public ICommand LoginCommand { get; }

        public bool MultiLane
        {
            get => Settings.MultiLane;
            set => Settings.MultiLane = value;
        }


        public string Password
        {
            get => password;
            // Also names IsLoginEnabled, because that value is computed from Password.
            set => SetProperty(ref password, value, nameof(IsLoginEnabled), nameof(Password));
        }

        public Operator SelectedUser
        {
            get => selectedUser;
            set
            {
                selectedUser = value;
                // Choosing an operator clears the password, or prefills that operator's stored
                // password when a debugger is attached. Change notifications are raised by hand
                // because the field is assigned directly.
                Password = Debugger.IsAttached && SelectedUser != null ? SelectedUser.UserPassword : "";
                OnPropertyChanged(nameof(SelectedUser));
                OnPropertyChanged(nameof(IsLoginEnabled));
            }
        }

        /// <summary>
        /// Every lane, zone and operator read or write goes through this one settings instance on
        /// the shared application control.
        /// </summary>
        private TSettings Settings => CoreControl.appControl.Settings;


        public int UserIndex
        {
            get => userIndex;
            set
            {
                SetProperty(ref userIndex, value);
            }
        }

        private ObservableCollection<Operator> userList = new ObservableCollection<Operator>();
        public ObservableCollection<Operator> UserList => userList;


        public void UpdateUserList()
        {
            // Syncs by Initials. Entries whose Initials are gone from the core list are removed,
            // and new ones are appended. Kept entries stay the same objects, so UserList.Contains
            // can still find the earlier selection.
            var operators = AppControl.UserList.ToList();
            var originalUserList = UserList.ToList();

            var initialSelectedUser = SelectedUser;

            // remove initials not in core operators

            foreach (var user in originalUserList)
            {
                if (operators.Find(u => u.Initials == user.Initials) == null)
                {
                    // Setting -1 marks that the list changed, and it triggers the reselection step
                    // below.
                    if (UserIndex >= 0)
                        UserIndex = -1;

                    UserList.Remove(user);
                }
            }



            // insert operators from core
            foreach (var user in operators)
            {
                if (originalUserList.Find(u => u.Initials == user.Initials) == null)
                {
                    if (UserIndex >= 0)
                        UserIndex = -1;

                    UserList.Add(user);
                }
            }


            // Also runs when UserIndex was already -1 with no change. The previous selection is
            // restored if still present, otherwise the first entry is chosen.
            if (UserIndex == -1)
            {
                // If selected user is no longer present then return to first one
                if (initialSelectedUser != null && UserList.Contains(initialSelectedUser))
                {
                    SelectedUser = initialSelectedUser;
                }
                else if (UserList.Count > 0)
                {
                    UserIndex = 0;
                }
            }
        }

        public LoginViewModel(INavigationService inavigationService, ICommunicationHost commHost)
        {
            this.inavigationService = inavigationService;
            this.commHost = commHost;
            this.CloseAction = async () => this.inavigationService.GoBack();

            // Subscribing before the first fill means lists that arrive later also update this
            // view model. FillSavedOperatorData depends on the list already being filled.
            commHost.OnUserListReceived += UpdateUserList;
            UpdateUserList();
            FillSavedOperatorData();
            // Uses the field selectedUser. If no user is selected or the user is not found,
            // IndexOf gives -1 and Math.Max clamps it to 0.
            UserIndex = Math.Max(UserList?.IndexOf(selectedUser) ?? -1, 0);

            CancelCommand = new RelayCommand(Logout);
            LoginCommand = new RelayCommand(ExecuteLoginCommand);
            RequestOperatorsCommand = new RelayCommand(ExecuteRequestOperatorsCommand);

            // Set on the field without notification, so an unlicensed app starts flagged as
            // invalid.
            passInvalid = CoreControl.appControl.ValidLicense == false;
            SetPageCaption("_UserLogin", isPopup: false);
        }

        public override void OnAppearing()
        {

        }

        public override void OnDisappearing()
        {
        }

        private void ExecuteRequestOperatorsCommand()
        {
            AppControl.CommHost.RequestUserList();
        }

        private void ExecuteLoginCommand()
        {
            // Nothing happens without both a valid index and a selected operator.
            if (UserIndex < 0 || SelectedUser == null) return;

            
            CoreControl.appControl.UserLoggedIn = Password == SelectedUser.UserPassword;

            // InvalidPasswordText is computed, so its change is raised explicitly after the flag
            // updates.
            IsPasswordInvalid = CoreControl.appControl.UserLoggedIn == false;
            OnPropertyChanged(nameof(InvalidPasswordText));

            // Success
            if (CoreControl.appControl.UserLoggedIn)
            {
                // Must come before SaveCurrentOperator, which reads CurrentOperator.
                CoreControl.appControl.CurrentOperator = SelectedUser;
                MyVar.UserGuid = CoreControl.appControl.CurrentOperator.Guid;
                SaveCurrentOperator();
                if (Settings.MultiLane)
                {
                    SetLogOnLane();
                }

                DoOnSucces();

                // The password is cleared only when no debugger is attached, so a debugging
                // session keeps it between logins.
                if (!Debugger.IsAttached)
                {
                    Password = "";
                }
               
                CloseAction();
            }
            else
            {
                // A failed check leaves no current operator on the shared application control.
                CoreControl.appControl.CurrentOperator = null;
            }
        }

        private void FillSavedOperatorData()
        {
            // Does nothing when the list is empty. Otherwise it selects the operator whose Guid
            // matches the saved one, falling back to index 0.
            if (UserList?.Any() != true) return;
            var savedOperator = LoadSavedOperator();
            var selectedUser = UserList.FirstOrDefault(o => o.Guid == savedOperator.Guid);

            Password = string.Empty;

            if (selectedUser != null)
            {
                UserIndex = UserList.IndexOf(selectedUser);
                SelectedUser = selectedUser;
                // Prefill password when debugging
                if (Debugger.IsAttached)
                {
                    Password = savedOperator.UserPassword;
                }
            }
            else
            {
                UserIndex = 0;
            }
        }

        private Operator LoadSavedOperator()
        {
            var userId = new TSetting(KEY_OPERATOR_ID);
            Settings.LoadSetting(userId);

            var userPassword = new TSetting(KEY_OPERATOR_PASSWORD);
            Settings.LoadSetting(userPassword);

            // Builds an Operator carrying only the two loaded values. It serves as a lookup key
            // and as a password source, not as a list entry.
            return new Operator { Guid = Convert.ToString(userId.Value), UserPassword = Convert.ToString(userPassword.Value) };
        }

        private void RemoveSavedOperator()
        {
            // Clears both saved keys, then persists the settings.
            Settings.RemoveSetting(KEY_OPERATOR_ID);
            Settings.RemoveSetting(KEY_OPERATOR_PASSWORD);

            Settings.Save();
        }

        private void SaveCurrentOperator()
        {
            // The Guid is always saved, and the password only under a debugger. Save then persists
            // both.
            Settings.SaveSetting(new TSetting(KEY_OPERATOR_ID, CoreControl.appControl.CurrentOperator.Guid));
            if (Debugger.IsAttached)
                Settings.SaveSetting(new TSetting(KEY_OPERATOR_PASSWORD, CoreControl.appControl.CurrentOperator.UserPassword));
            Settings.Save();
        }

        /// <summary>
        /// Bound to CancelCommand. It clears the login state on the shared application control and
        /// closes the page through CloseAction, which navigates back.
        /// </summary>
        public void Logout()
        {
            CoreControl.appControl.UserLoggedIn = false;
            CoreControl.appControl.CurrentOperator = null;

            if (!Debugger.IsAttached)
            {
                Password = "";
            }

            CloseAction();
        }
    }
}

/*
 * Lists the application's users for editing their admin flags. The constructor marks a user as
 * admin when their initials are in the settings' AdmUsers, and adds every user to Users. Save
 * passes the user list to the data service and rebuilds AdmUsers from the users whose flag is set.
 * Leaving the page with the back button always runs Save.
 */
using TelroZa.Core.AppControl.Interfaces;
using TelroZa.Core.Models;
using TelroZa.Core.Services.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelroZa.Core.ViewModels
{
    public class UserSelectionViewModel : ViewModelBase
    {
        public ObservableCollection<Operator> Users { get; } = new ObservableCollection<Operator>();
        
        private ITAppControl appControl;

        public UserSelectionViewModel(ITAppControl appControl)
        {
            this.appControl = appControl;
            foreach (var user in appControl.UserList)
            {
                if (appControl.Settings.AdmUsers.Contains(user.Initials))
                {
                    // Users whose initials are not listed keep whatever IsAdm value they already
                    // had.
                    user.IsAdm = true;
                }
                Users.Add(user);
            }
            SetPageCaption("", false, false);
        }

        public void Save()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataService>().UpdateUsers(appControl.UserList);

            var AdmUsers = new List<string>();
            foreach (var user in Users)
            {
                if (user.IsAdm == true)
                {
                    AdmUsers.Add(user.Initials);
                }
            }
            appControl.Settings.AdmUsers = AdmUsers;
        }

        public override bool OnBackButtonPressed() {
            Save();
            return false;
        }
    }
}

/*
 * Edits the ordered list of speed-test targets kept in the data service. Loading fills
 * SpeedTestTargetItems and selects the first row, and the TargetDistance and TargetSpeed
 * properties write through to whichever Target is selected, saving each change at once. Insert and
 * delete keep each target's No equal to its list position plus one by renumbering the rows that
 * follow and saving each of them. Collection<Target> raises no change notifications, so every
 * structural change ends by invoking DoOnRefresh so that a subscribed view can redraw.
 */
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;
using TelroZa.Core.Services;
using TelroZa.Core.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelroZa.Core.ViewModels
{
    public class SpeedTestTargetViewModel : ViewModelBase
    {
        private IDataService dataService;

        private Collection<Target> speedTestTargetItems = new Collection<Target>();

        private string distance = "0";
        private string speed = "0";
        private string targetDistance = "0";
        private string targetSpeed = "0";

        private string speedUnitText = "km/t";

        private int selectedRowIndex;
        private Target selectedRowObject;

        /// <summary>
        /// Raised by ExecuteRefreshCommand after loads, inserts and deletes; it is the only signal
        /// a view gets that SpeedTestTargetItems changed.
        /// </summary>
        public event Action DoOnRefresh;

        public ICommand DeleteCommand
        {
            get;
            internal set;
        }

        public ICommand InsertCommand
        {
            get;
            internal set;
        }

        public ICommand RefreshCommand
        {
            get;
            internal set;
        }

        public Collection<Target> SpeedTestTargetItems
        {
            get { return speedTestTargetItems; }
        }

        public bool UseTarget
        {
            get { return true; }
        }

        public bool EditModeActive
        {
            get { return true; }
        }

        /// <summary>
        /// The setter ignores negative values, and an unchanged value raises no notification.
        /// </summary>
        public int SelectedRowIndex
        {
            get
            {
                return selectedRowIndex;
            }

            set
            {
                if (selectedRowIndex != value && value >= 0)
                {
                    selectedRowIndex = value;
                    OnPropertyChanged("SelectedRowIndex");
                }
            }
        }

        public Target SelectedRowObject
        {
            get
            {
                return selectedRowObject;
            }

            // Also announces No, TargetDistance and TargetSpeed, because those three read straight
            // from the selected row and bound editors must re-read them.
            set
            {
                selectedRowObject = value;
                OnPropertyChanged("No");
                OnPropertyChanged("TargetDistance");
                OnPropertyChanged("TargetSpeed");
            }
        }

        public int No
        {
            get
            {
                if (SelectedRowObject == null)
                { return 0; }

                return SelectedRowObject.No;
            }
        }

        /// <summary>
        /// Reads 0 when nothing is selected. The setter saves only when a row is selected and the
        /// value differs, and it starts dataService.UpdateAsync without awaiting it before
        /// announcing the change.
        /// </summary>
        public float TargetDistance
        {
            get
            {
                if (SelectedRowObject == null)
                { return 0f; }

                return SelectedRowObject.Distance;
            }

            set
            {
                if (value != TargetDistance && SelectedRowObject != null)
                {
                    SelectedRowObject.Distance = value;
                    dataService.UpdateAsync(SelectedRowObject);
                    OnPropertyChanged("TargetDistance");
                }
            }
        }

        /// <summary>
        /// Exposed as double while Target stores a float, so the setter narrows the value with a
        /// cast; 42.27 comes back as the nearest float value.
        /// </summary>
        public double TargetSpeed
        {
            get
            {
                return SelectedRowObject?.Speed ?? 0f;
            }

            set
            {
                if (value != TargetSpeed && SelectedRowObject != null)
                {
                    SelectedRowObject.Speed = (float)value;
                    dataService.UpdateAsync(SelectedRowObject);
                    OnPropertyChanged("TargetSpeed");
                }
            }
        }

        public SpeedTestTargetViewModel(IDataService dataService)
        {
            this.dataService = dataService;
            InsertCommand = new RelayCommand(ExecuteInsertCommand);
            DeleteCommand = new RelayCommand(ExecuteDeleteCommand);
            RefreshCommand = new RelayCommand(ExecuteRefreshCommand);

            SelectedRowIndex = 0;
        }

        protected override string GetPageTitle()
        {
            return "_SpeedTestTarget";
        }

        /// <summary>
        /// Clears the list first so that repeated appearances don't duplicate rows. After filling,
        /// row 0 becomes the selection only when the store returned targets; otherwise the previous
        /// selection is kept.
        /// </summary>
        private async Task LoadTargets()
        {
            SpeedTestTargetItems.Clear();
            IEnumerable<Target> items = await dataService.GetTargetsSpeedsAsync();
            foreach (Target item in items)
            {
                SpeedTestTargetItems.Add(item);
            }

            if (SpeedTestTargetItems.Count > 0)
            {
                SelectedRowIndex = 0;
                SelectedRowObject = SpeedTestTargetItems[0];
            }

            ExecuteRefreshCommand();
        }

        public override async void OnAppearing()
        {
            await LoadTargets();
        }

        /// <summary>
        /// Removes the selected target from the store and from the list, then lowers the No of
        /// every later row by one and saves each. With rows No 1–4 and index 1 deleted, the rows
        /// numbered 3 and 4 move to indexes 1 and 2 and become No 2 and 3.
        /// </summary>
        private async void ExecuteDeleteCommand()
        {
            try
            {
                int selectedIndex = SelectedRowIndex;
                if (selectedIndex < 0)
                {
                    return;
                }

                // The deletion is stored before the list changes, so if the store call throws, the
                // catch below ends the command with the list as it was.
                await dataService.DeleteAsync(SelectedRowObject);

                SpeedTestTargetItems.Remove(SelectedRowObject);

                for (int i = selectedIndex; i < SpeedTestTargetItems.Count; i++)
                {
                    int newNum = SpeedTestTargetItems[i].No - 1;
                    SpeedTestTargetItems[i].No = newNum;
                    await dataService.UpdateAsync(SpeedTestTargetItems[i]);
                }

                // Keeps the selection inside the shortened list: deleting the last of 3 rows
                // (index 2) moves the selection to index 1.
                if (SpeedTestTargetItems.Count == 0)
                {
                    SelectedRowIndex = -1;
                }
                else if (selectedIndex >= SpeedTestTargetItems.Count)
                {
                    SelectedRowIndex = SpeedTestTargetItems.Count - 1;
                }
                else
                {
                    SelectedRowIndex = selectedIndex;
                }

                ExecuteRefreshCommand();
                // Re-reads the selected row from the index, so the editors show the row that moved
                // into the deleted row's place.
                SelectedRowObject = SpeedTestTargetItems.Count > 0 ? SpeedTestTargetItems[SelectedRowIndex] : null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Makes room after the selected row by adding one to the No of every later row, walking
        /// from the end down and saving each. It then creates a Target numbered one past the
        /// selection and inserts it at that position. With rows No 1–3 and index 0 selected, rows 3
        /// and 2 become 4 and 3, and the new No 2 goes in at index 1. With no selected object, the
        /// number is Count + 1.
        /// </summary>
        private async void ExecuteInsertCommand()
        {
            if (SelectedRowIndex >= 0)
            {
                // Update all rows that are after this row.
                for (int i = SpeedTestTargetItems.Count - 1; i > SelectedRowIndex; i--)
                {
                    SpeedTestTargetItems[i].No = SpeedTestTargetItems[i].No + 1;
                    await dataService.UpdateAsync(SpeedTestTargetItems[i]);
                }
            }

            int no = SelectedRowIndex >= 0 && SelectedRowObject != null ? SelectedRowObject.No + 1 : SpeedTestTargetItems.Count + 1;
            Target item = new Target(no);
            await dataService.InsertAsync(item);
            // The list position is derived from the number, which relies on every row's No being
            // its index plus one.
            SpeedTestTargetItems.Insert(no - 1, item);
            ExecuteRefreshCommand();
            SelectedRowIndex = no - 1;
            SelectedRowObject = SpeedTestTargetItems[SelectedRowIndex];
        }

        public void ExecuteRefreshCommand()
        {
            if (DoOnRefresh != null)
            {
                DoOnRefresh();
            }
        }
    }
}

using SQLite;
using System.Linq;
using System.Windows.Input;
using TelroZa.Core.Helpers;
using TelroZa.Core.ViewModels;
using System.Runtime.CompilerServices;

namespace TelroZa.Core.VisualInspection
{
    /// <summary>
    /// Base node of the inspection tree; every group, item, location and template derives from it
    /// and nests children in Items.
    /// </summary>
    public class VisualInspectionElement : ViewModelBase
    {
        private bool isSelected;
        private int level;

        /// <summary>
        /// Make the item able to be part of a multiple seelction items list
        /// </summary>
        public bool MultiSelect;

        /// <summary>
        /// Items belonging to this item
        /// </summary>
        public ObservableCollectionItems<VisualInspectionElement> Items =
            new ObservableCollectionItems<VisualInspectionElement>();
        
        public VisualInspectionElement()
        {
            // Defaults
            ID = -1;
            // A fresh element stands for the tree root until a subclass or caller overwrites ID
            // and Name.
            Name = "Root";

            // Commands
            ToggleCheckCommand = new RelayCommand(ExecuteToggleCheckCommand);
            // Check and uncheck can always execute, so bound buttons are never disabled by these
            // commands.
            CheckCommand = new RelayCommand(ExecuteCheckCommand, CanExecuteCheckCommand);
            UncheckCommand = new RelayCommand(ExecuteUncheckCommand, CanExecuteUncheckCommand);
        }

        /// <summary>
        /// ID of main field category (from which guide level the items is shown)
        /// </summary>
        public int GroupID { get; set; }

        private void ExecuteUncheckCommand() {
            IsVerified = false;
        }

        private bool CanExecuteUncheckCommand() {
            return true;
        }

        private void ExecuteToggleCheckCommand() {
            IsVerified = !IsVerified;
        }

        private void ExecuteCheckCommand() {
            IsVerified = true;
        }

        private bool CanExecuteCheckCommand() {
            return true;
        }
        
        /// <summary>
        /// Commands and view state are marked ignored so SQLite-net does not try to map them to
        /// columns.
        /// </summary>
        [IgnoreAttribute]
        public ICommand ToggleCheckCommand { get; internal set; }
        [IgnoreAttribute]
        public ICommand CheckCommand { get; internal set; }
        [IgnoreAttribute]
        public ICommand UncheckCommand { get; internal set; }
        
        /// <summary>
        /// Identify the item or what type of item it is
        /// </summary>
        [IgnoreAttribute]
        public virtual int ID { get; set; }

        /// <summary>
        /// Technical flag for if the item is selected or not
        /// </summary>
        [IgnoreAttribute]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Raising only on a real change avoids redundant UI refreshes from repeated
                // selection.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether or not the item is verified/approved
        /// </summary>
        [IgnoreAttribute]
        public virtual bool IsVerified { get; set; }

        /// <summary>
        /// View level of the item (items under each main category increases by one for each level)
        /// </summary>
        [IgnoreAttribute]
        public int Level
        {
            get => level;
            set
            {
                // Setting a level pushes level+1 down to every child recursively, so setting the
                // root to 0 gives children 1 and grandchildren 2. Children added later keep their
                // own level until the parent's level changes again.
                if (level != value)
                {
                    level = value;
                    foreach (var item in Items)
                    {
                        item.Level = level+1;
                    }
                }
            }
        }

        /// <summary>
        /// Name of the item
        /// </summary>
        [IgnoreAttribute]
        public virtual string Name { get; set; }

        /// <summary>
        /// Sorting order of item
        /// </summary>
        [IgnoreAttribute]
        public virtual int Place { get; set; }

        /// <summary>
        /// UI information for which type of icon should be shown
        /// </summary>
        [IgnoreAttribute]
        public virtual bool RectangleIcon
        {
            // Base elements never show the rectangle icon; the setter ignores writes so bindings
            // do not fail.
            get => false;
            set { }
        }

        /// <summary>
        /// Is the item selected or not
        /// </summary>
        [IgnoreAttribute]
        public bool Selected { get; set; }

        /// <summary>
        /// Calculate the faultlevel of the instance of the object
        /// </summary>
        /// <returns>How passe it is</returns>
        public virtual FaultLevel GetFaultLevel()
        {
            ObservableCollectionItems<VisualInspectionElement> itemsToTraverse;
            // A template rolls up its overview items rather than Items, so the result does not
            // depend on the current view mode.
            if (this is VisualInspectionTestTemplate template)
                itemsToTraverse = template.OverviewItems;
            else
                itemsToTraverse = Items;

            if (itemsToTraverse != null)
            {
                // Ranking is NotPassed worst, then PassedWithDefects, then Passed, then None. For
                // children Passed, PassedWithDefects, Passed the result is PassedWithDefects.
                var currentLevel = FaultLevel.None;
                foreach (var item in itemsToTraverse)
                {
                    switch (item.GetFaultLevel())
                    {
                        // If any is just passed. Go to the passed status if not worse status already is found
                        case FaultLevel.Passed:
                            // Passed must not overwrite a worse state already found among earlier
                            // children.
                            if (currentLevel != FaultLevel.PassedWithDefects && currentLevel != FaultLevel.NotPassed)
                                currentLevel = FaultLevel.Passed;
                            break;
                        // If any have defects, but only suggestions then show that one if no lover level is found
                        case FaultLevel.PassedWithDefects:
                            currentLevel = FaultLevel.PassedWithDefects;
                            break;
                        // If any is not passed, then return that value (not passed is lowest level)
                        case FaultLevel.NotPassed:
                            // NotPassed cannot be beaten, so the remaining children are skipped.
                            return FaultLevel.NotPassed;
                    }
                }
                // An empty collection yields None, not Passed.
                return currentLevel;
            }
            return FaultLevel.None;
        }
        
        
        /// <summary>
        /// Returns whether or not the item has faults
        /// </summary>
        public virtual bool HasFaults()
        {
            if (Items != null)
            {
                // Recurses through the whole subtree; any descendant reporting faults makes this
                // true.
                return Items.Any(t => t.HasFaults());
            }
            return false;
        }
    }
}

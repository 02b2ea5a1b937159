using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.AppControl;

namespace TelroZa.Core.InspectionTest.Braketest {
    /// <summary>
    /// Keeps up to six user-chosen commands, Stop always among them, and shows them in the order
    /// chosen.
    /// </summary>
    public class X010QuickButtonKeyPad : X010ButtonPaletteKeyPad, IQuickButtonKeyPad {
        private List<int> quickcommands = new List<int>();
        public X010QuickButtonKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) {
            QuickCommands.Add((int)X010_IR.CMD_STOP);
        }
        public X010QuickButtonKeyPad() : base(79, 69) {
            QuickCommands.Add((int)X010_IR.CMD_STOP);
        }

        public List<int> QuickCommands {
            get { return quickcommands; }
            set {
                // The given list is adopted, not copied, and Stop is put first if it is missing.
                quickcommands = value;
                if (!quickcommands.Contains((int)X010_IR.CMD_STOP)) {
                    quickcommands.Insert(0, (int)X010_IR.CMD_STOP);
                }
                OnPropertyChanged("ButtonList");
            }
        }

        /// <summary>
        /// Set the default X010 quick buttons
        /// </summary>
        public void ApplyDefault() {
            // The default set has five entries including Stop, leaving room for one more through
            // Add.
            QuickCommands.Clear();
            // Set the desired set of buttons as tmp variable
            var tmp = CoreControl.appControl.Settings.CustomerUseX210()
                ? new[] { X010_IR.CMD_G, X010_IR.CMD_STOP, X010_IR.CMD_C, X010_IR.CMD_B, X010_IR.CMD_LPRINT }
                : new[] { X010_IR.CMD_G, X010_IR.CMD_STOP, X010_IR.CMD_AFFJ, X010_IR.CMD_LPRINT, X010_IR.CMD_SLET };
            // Add all the desired commands
            foreach (var iRCmd in tmp) {
                QuickCommands.Add((int)iRCmd);
            }
            // Refresh the button list
            OnPropertyChanged("ButtonList");
        }
        /// <summary>
        /// Adds a command to the button list, given the constraint (5 buttons max for all).
        /// </summary>
        /// <param name="command"></param>
        public void Add(int command) {
            // Duplicates and a seventh command are ignored without notice.
            if (!QuickCommands.Contains(command) && QuickCommands.Count < 6) {
                QuickCommands.Add(command);
                OnPropertyChanged("ButtonList");
            }
        }
        /// <summary>
        /// Removes the specified command from the quick buttons.
        /// </summary>
        /// <param name="command"></param>
        public void Remove(int command) {
            QuickCommands.Remove(command);

            // Ensure at least the Stop key to be there..
            if (command == (int)X010_IR.CMD_STOP) {
                // Removing Stop re-adds it at the end, so Stop stays present but moves to the last
                // position.
                Add(command);
            }
            OnPropertyChanged("ButtonList");
        }
        protected override IList<KeyPadButton> GetButtonList() {
            var buttons = base.GetButtonList();

            IList<KeyPadButton> lst = new List<KeyPadButton>();
            // LINQ query for inserting buttons in the order they were added instead of the pre-defined order.
            foreach (int command in QuickCommands) {
                // Commands with no matching palette button are skipped, so the list can be shorter
                // than QuickCommands.
                var button = buttons.FirstOrDefault(b => b.Command == command);
                if (button != null) {
                    lst.Add(button);
                }
            }
            return lst;
        }
    }
}

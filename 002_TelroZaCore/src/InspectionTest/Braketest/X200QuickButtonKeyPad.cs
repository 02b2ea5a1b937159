using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.AppControl;

namespace TelroZa.Core.InspectionTest.Braketest {
    /// <summary>
    /// X200 variant of the quick pad: up to six commands, Stop always included.
    /// </summary>
    public class X200QuickButtonKeyPad : X200ButtonPaletteKeyPad, IQuickButtonKeyPad {
        private List<int> quickcommands = new List<int>();
        public X200QuickButtonKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) {
            QuickCommands.Add((int)X200_IR.CMD_STOP);
        }
        public X200QuickButtonKeyPad() : base(79, 69) {
            QuickCommands.Add((int)X200_IR.CMD_STOP);
        }

        public List<int> QuickCommands {
            get { return quickcommands; }
            set {
                // The given list is adopted, not copied, and Stop is put first if it is missing.
                quickcommands = value;
                if (!quickcommands.Contains((int)X200_IR.CMD_STOP)) {
                    quickcommands.Insert(0, (int)X200_IR.CMD_STOP);
                }
                OnPropertyChanged("ButtonList");
            }
        }

        /// <summary>
        /// Set the default X200 quick buttons
        /// </summary>
        public void ApplyDefault() {
            // Six defaults fill the whole six-slot limit, so Add does nothing until one is
            // removed.
            var tmp = new[] { X200_IR.CMD_G, X200_IR.CMD_STOP, X200_IR.CMD_B, X200_IR.CMD_C, X200_IR.CMD_D, X200_IR.CMD_MM };

            // Clear all buttons and add the desired ones
            QuickCommands.Clear();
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
            if (command == (int)X200_IR.CMD_STOP) {
                // Removing Stop re-adds it at the end, so it is never absent.
                Add(command);
            }
            OnPropertyChanged("ButtonList");
        }
  

        protected override IList<KeyPadButton> GetButtonList() {
            var buttons = base.GetButtonList();

            IList<KeyPadButton> lst = new List<KeyPadButton>();
            // LINQ query for inserting buttons in the order they were added instead of the pre-defined order.
            foreach (int command in QuickCommands) {
                // Commands with no matching palette button are skipped, so the shown list can be
                // shorter.
                var button = buttons.FirstOrDefault(b => b.Command == command);
                if (button != null) {
                    lst.Add(button);
                }
            }
            return lst;
        }
    }
}

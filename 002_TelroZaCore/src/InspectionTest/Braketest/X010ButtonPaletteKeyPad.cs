using System;
using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.InspectionTest.Braketest {
    /// <summary>
    /// Shows the remote-control buttons first, then every input-pad button whose command is not
    /// already present.
    /// </summary>
    public class X010ButtonPaletteKeyPad : X010RemoteCtrlKeyPad, IButtonPaletteKeyPad {
        public X010ButtonPaletteKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) {
            IncludeStop = true;
        }
        public X010ButtonPaletteKeyPad() : base(79, 69) {
            IncludeStop = true;
        }
        public bool IncludeStop { get; set; }
        protected override IList<KeyPadButton> GetButtonList() {
            X010RemoteInputKeyPad useDefault = new X010RemoteInputKeyPad(BorderDimension, ImageDimension);
            var buttons = base.GetButtonList();
            KeyCompare keycompare = new KeyCompare();
            // Copy all buttons from X010RemoteInputKeyPad to the button list (that don't exist in List)
            foreach (KeyPadButton tbl in useDefault.ButtonList) {
                // Does not have this key, insert to the collection
                if (!buttons.Contains(tbl, keycompare)) {
                    buttons.Add(tbl);
                }
            }
            // Stop button might be removed from the initial X010 GetButtonList when IncludeStop is False
            if (!IncludeStop) {
                // Command 2 is treated as Stop here.
                var stopButton = buttons.FirstOrDefault(b => b.Command == 2);
                if (stopButton != null) {
                    buttons.Remove(stopButton);
                }
            }
            // Empty button should not be visible
            var empty = buttons.FirstOrDefault(b => b.Command == -1);
            if (empty != null) {
                buttons.Remove(empty);
            }

            return buttons;
        }


  
    }
}

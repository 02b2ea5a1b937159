using System;
using System.Collections.Generic;
using System.Linq;
using TelroZa.Core.ViewModels;

namespace TelroZa.Core.InspectionTest.Braketest {
    /// <summary>
    /// Same merge as the X010 palette, but the -1 placeholder is not removed here.
    /// </summary>
    public class X200ButtonPaletteKeyPad : X200RemoteCtrlKeyPad, IButtonPaletteKeyPad {
        public X200ButtonPaletteKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) {
            IncludeStop = true;
        }
        public X200ButtonPaletteKeyPad() : base(79, 69) {
            IncludeStop = true;
        }
        public bool IncludeStop { get; set; }
        protected override IList<KeyPadButton> GetButtonList() {
            X200RemoteInputKeyPad useDefault = new X200RemoteInputKeyPad(BorderDimension, ImageDimension);
            var buttons = base.GetButtonList();
            KeyCompare keycompare = new KeyCompare();
            // Copy all buttons from X200RemoteInputKeyPad to the button list (that don't exist in List)
            foreach (KeyPadButton tbl in useDefault.ButtonList) {
                // Does not have this key, insert to the collection
                if (!buttons.Contains(tbl, keycompare)) {
                    buttons.Add(tbl);
                }
            }
            // Stop button might be removed from the initial X200 GetButtonList when IncludeStop is False
            if (!IncludeStop) {
                // Command 2 is treated as Stop here.
                var stopButton = buttons.FirstOrDefault(b => b.Command == 2);
                if (stopButton != null) {
                    buttons.Remove(stopButton);
                }
            }



            return buttons;
        }


  
    }
}

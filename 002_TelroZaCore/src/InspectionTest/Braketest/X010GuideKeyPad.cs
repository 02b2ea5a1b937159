/*
 * Registers one button per X010 command in a private ButtonList, then exposes as the keypad's
 * ButtonList only the commands named in Commands, in that order; Commands starts as stop and then
 * LR. X010Buttons instead returns every registered entry as a new button with zero sizes.
 * GuideCommands lists the same two commands, but it builds a new list on each read and
 * GetButtonList does not use it.
 */
using System;
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest {
    public class X010GuideKeyPad : KeyPad {
        public IList<X010_IR> GuideCommands {
            get {
                List<X010_IR> lst = new List<X010_IR>();
                lst.Add(X010_IR.CMD_STOP);
                lst.Add(X010_IR.CMD_LR);
                return lst;
            }
        }
        /// <summary>
        /// Chains to the sized constructor so the default keys are created with sizes 79 and 69.
        /// </summary>
        public X010GuideKeyPad() : this(79, 69) { }
        public List<X010_IR> Commands = new List<X010_IR>();
        private ButtonList Buttons = new ButtonList();
        /// <summary>
        /// The base constructor runs before this body, so every CreateButton below already uses the
        /// passed sizes.
        /// </summary>
        public X010GuideKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) {
            Commands.Add(X010_IR.CMD_STOP);
            Commands.Add(X010_IR.CMD_LR);

            Buttons.Add(CreateButton((int)X010_IR.CMD_STOP, "BStop.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_LPRINT, "BPrint.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_B, "BB.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_C, "BC.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_GRAPH, "BGraph.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_E, "BE.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_F, "BF.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_G, "BG.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_H, "BH.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_I, "BI.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_J, "BJ.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_K, "BK.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_L, "BL.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_P, "BP.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_AFFJ, "BAffjed.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_TERMIN, "B2x4.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_PEDAL, "BPedal.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_HIVIS, "BHI.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_U, "BU.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_Z, "BZ.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_M, "Bm.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_R, "BReset.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_H1, "BHold.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_SLET, "BClear.png"));
            // In these three-argument calls, the middle number becomes the button's
            // CommandFeedback, which then differs from its Command.
            Buttons.Add(CreateButton((int)X010_IR.CMD_S1, 28, "BS1.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_S2, 37, "BS2.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_0, 16, "B0.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_1, 23, "B1.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_2, 24, "B2.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_3, 25, "B3.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_4, 20, "B4.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_5, 21, "B5.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_6, 22, "B6.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_7, 17, "B7.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_8, 18, "B8.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_9, 19, "B9.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_POP50, 31, "Bp50.png"));
            Buttons.Add(CreateButton((int)X010_IR.CMD_MOP50, 30, "Bm50.png"));

        }
        public List<KeyPadButton> X010Buttons() {
            List<KeyPadButton> lst = new List<KeyPadButton>();
            foreach (var kvp in Buttons) {
                // Each copy gets its entry key as both Command and CommandFeedback, so the
                // separate feedback numbers set in the constructor are not carried over, and both
                // of its sizes are 0.
                KeyPadButton btn = new KeyPadButton(kvp.Key, kvp.Key, kvp.Value.Filename, 0, 0);
                lst.Add(btn);
            }
            return lst;
        }

  
        protected override IList<KeyPadButton> GetButtonList() {
            List<KeyPadButton> lst = new List<KeyPadButton>();
            try {
                // If a lookup throws, the loop stops, the exception is swallowed and the buttons
                // found before it are returned; with Commands of stop then LR, a throw on LR
                // leaves a one-button list.
                foreach (X010_IR ir in Commands) {
                    lst.Add(Buttons[(int)ir]);
                }
            } catch (Exception) {
                // Something went VERY wrong here
            }

            return lst;
        }
    }
}

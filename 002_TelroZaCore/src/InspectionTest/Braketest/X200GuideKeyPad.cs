/*
 * Registers one button per X200 command in a private ButtonList and shows only those listed in
 * Commands, in list order; Commands starts as stop and then LR. X200Buttons returns every
 * registered entry as a new button with zero sizes and its key as both command and feedback.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest {
	public class X200GuideKeyPad : KeyPad {
		/// <summary>
		/// Chains to the sized constructor so the default keys exist with sizes 79 and 69.
		/// </summary>
		public X200GuideKeyPad() : this(79, 69) { }
		public List<X200_IR> Commands = new List<X200_IR>();
		private ButtonList Buttons = new ButtonList();
        /// <summary>
        /// The base constructor has already set the sizes, so each CreateButton here uses them;
        /// every button gets a single command, so its feedback equals its command.
        /// </summary>
        public X200GuideKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) {
			Commands.Add(X200_IR.CMD_STOP);
			Commands.Add(X200_IR.CMD_LR);

			Buttons.Add(CreateButton((int)X200_IR.CMD_A, "BA.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_B, "BB.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_STOP, "BStop.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_C, "BC.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_D, "BD.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_E, "BE.png"));

			Buttons.Add(CreateButton((int)X200_IR.CMD_F, "BF.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_G, "BG.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_H, "BH.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_I, "BI.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_J, "BJ.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_K, "BK.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_L, "BL.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_MM, "BMM.png"));

			Buttons.Add(CreateButton((int)X200_IR.CMD_N, "BN.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_O, "BO.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_P, "BP.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_R, "BR.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_S, "BS.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_T, "BT.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_U, "BU.png"));

			Buttons.Add(CreateButton((int)X200_IR.CMD_V, "BV.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_Y, "BY.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_Z, "BZ.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_ABC123, "BABC123.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_X, "BX.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_W, "BW.png"));




			Buttons.Add(CreateButton((int)X200_IR.CMD_0, "B0.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_1, "B1.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_2, "B2.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_3, "B3.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_4, "B4.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_5, "B5.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_6, "B6.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_7, "B7.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_8, "B8.png"));
			Buttons.Add(CreateButton((int)X200_IR.CMD_9, "B9.png"));
            Buttons.Add(CreateButton((int)X200_IR.CMD_WEIGHTREG, "WeightReg.png"));
		}
		public List<KeyPadButton> X200Buttons() {
			List<KeyPadButton> lst = new List<KeyPadButton>();
			foreach (var kvp in Buttons) {
				// The copies are new objects, so changing them leaves the buttons returned through
				// ButtonList untouched.
				KeyPadButton btn = new KeyPadButton(kvp.Key, kvp.Key, kvp.Value.Filename, 0, 0);
				lst.Add(btn);
			}
			return lst;
		}
		/// <summary>
		/// TryGetValue skips any command that has no registered button and the loop continues, so
		/// the result can be shorter than Commands but the loop never stops early.
		/// </summary>
		protected override IList<KeyPadButton> GetButtonList() {
			List<KeyPadButton> lst = new List<KeyPadButton>();
			foreach (X200_IR ir in Commands) {
				KeyPadButton btn;
				if (Buttons.TryGetValue((int)ir, out btn)) {
						lst.Add(btn);
					}
			}
			return lst;
		}
	}
}

/*
 * Builds the remote-control key pad's button list and swaps two images based on a customer
 * setting. When the application settings report X210 use, the first button shows BA and the fifth
 * shows Print; otherwise Print comes first and Graph fifth. The list is rebuilt on every call, and
 * RemoteButtonList exposes that call publicly.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class X010RemoteCtrlKeyPad : KeyPad
    {
        public X010RemoteCtrlKeyPad(int borderDimension = 79 , int imageDimension = 69) : base(borderDimension, imageDimension)

        {
        }

        /// <summary>
        /// C# binds a plain new X010RemoteCtrlKeyPad() to this constructor rather than the
        /// optional-parameter one, because it prefers a candidate that needs no defaulted
        /// arguments; both pass 79 and 69.
        /// </summary>
        public X010RemoteCtrlKeyPad() : base(79, 69) { }

        public IList<KeyPadButton> RemoteButtonList => GetButtonList();

        protected override IList<KeyPadButton> GetButtonList()
        {
            List<KeyPadButton> buttonList = new List<KeyPadButton>();
            // A null appControl takes the non-X210 branch, so the list can still be built before
            // application control is set.
            if (TelroZa.Core.AppControl.CoreControl.appControl != null && TelroZa.Core.AppControl.CoreControl.appControl.Settings.CustomerUseX210())
            {
                buttonList.Add(CreateButton(0, 11, "BA.png"));
            }
            else
            {
                buttonList.Add(CreateButton(0, 11, "BPrint.png"));
            }

            buttonList.Add(CreateButton(1, 13, "BB.png"));
            buttonList.Add(CreateButton(2, 2, "BStop.png"));
            buttonList.Add(CreateButton(3, 12, "BC.png"));
            // The same check is repeated here; both branches keep 4 and 10 as arguments, so only
            // the image changes.
            if (TelroZa.Core.AppControl.CoreControl.appControl != null && TelroZa.Core.AppControl.CoreControl.appControl.Settings.CustomerUseX210())
            {
                buttonList.Add(CreateButton(4, 10, "BPrint.png"));
            }
            else
            {
                buttonList.Add(CreateButton(4, 10, "BGraph.png"));
            }
            buttonList.Add(CreateButton(5, 15, "BE.png"));
            buttonList.Add(CreateButton(6, 38, "BF.png"));
            buttonList.Add(CreateButton(7, 0, "BG.png"));
            buttonList.Add(CreateButton(8, 1, "BH.png"));
            buttonList.Add(CreateButton(9, 14, "BI.png"));
            buttonList.Add(CreateButton(10, 33, "BJ.png"));
            buttonList.Add(CreateButton(11, 32, "BK.png"));
            buttonList.Add(CreateButton(12, 36, "BL.png"));
            // Uses the two-argument overload with -1 and an empty image name, placed between the L
            // and P buttons.
            buttonList.Add(CreateButton(-1, ""));
            buttonList.Add(CreateButton(19, 26, "BP.png"));
            buttonList.Add(CreateButton(25, 27, "BAffjed.png"));
            buttonList.Add(CreateButton(29, 4, "B2x4.png"));
            buttonList.Add(CreateButton(30, 29, "BPedal.png"));
            buttonList.Add(CreateButton(34, 5, "BHI.png"));
            buttonList.Add(CreateButton(24, 3, "BU.png"));
            buttonList.Add(CreateButton(41, 42, "BZ.png"));
            buttonList.Add(CreateButton(42, 43, "Bm.png"));
            buttonList.Add(CreateButton(43, 44, "BReset.png"));
            buttonList.Add(CreateButton(44, 45, "BHold.png"));
            buttonList.Add(CreateButton(45, 41, "BClear.png"));
            // List order follows the Add calls rather than the first arguments: 24 comes after 34,
            // and 43 Reset comes before 44 Hold.
            return buttonList;
        }
    }
}

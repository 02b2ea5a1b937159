/*
 * Defines three button lists over related keys. The protected override returns F, S1, S2, plus and
 * minus 50, and the digits 0 to 9. ButtonList1 holds only Stop among empty entries. ButtonList2
 * repeats the numeric set in a different order, with G in place of F. Each getter rebuilds its
 * list on every access.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class X010RemoteInputKeyPad : KeyPad
    {
        public X010RemoteInputKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension)
        {
        }

        public X010RemoteInputKeyPad() : base(79, 69) { }

        /// <summary>
        /// The empty setter discards any assigned list, so reading this property always returns
        /// what GetButtonList1 builds.
        /// </summary>
        public IList<KeyPadButton> ButtonList1 { get => GetButtonList1(); set { } }

        public IList<KeyPadButton> ButtonList2 { get => GetButtonList2(); set { } }

        protected override IList<KeyPadButton> GetButtonList()
        {
            return new List<KeyPadButton>()
            {
                CreateButton(6, 38, "BF.png"),
                CreateButton(15, 28, "BS1.png"),
                CreateButton(20, 37, "BS2.png"),
                CreateButton(33, 31, "B+50.png"),
                CreateButton(32, 30, "B-50.png"),
                CreateButton(31, 16, "B0.png"),
                CreateButton(26, 23, "B1.png"),
                CreateButton(27, 24, "B2.png"),
                CreateButton(28, 25, "B3.png"),
                CreateButton(21, 20, "B4.png"),
                CreateButton(22, 21, "B5.png"),
                CreateButton(23, 22, "B6.png"),
                CreateButton(16, 17, "B7.png"),
                CreateButton(17, 18, "B8.png"),
                CreateButton(18, 19, "B9.png")
            };
        }

        protected IList<KeyPadButton> GetButtonList1()
        {
            // Five entries with Stop in the middle, using the same arguments, 2 and 2, as Stop on
            // the remote-control pad.
            return new List<KeyPadButton>()
            {
                CreateButton(-1, ""),
                CreateButton(-1, ""),
                CreateButton(2, 2, "BStop.png"),
                CreateButton(-1, ""),
                CreateButton(-1, "")
            };
        }

        protected IList<KeyPadButton> GetButtonList2()
        {
            // Uses the image names Bp50 and Bm50 for the same 33/31 and 32/30 arguments that
            // GetButtonList pairs with B+50 and B-50.
            return new List<KeyPadButton>()
            {
                CreateButton(15, 28, "BS1.png"),
                CreateButton(16, 17, "B7.png"),
                CreateButton(17, 18, "B8.png"),
                CreateButton(18, 19, "B9.png"),
                CreateButton(7, 0, "BG.png"),
                CreateButton(20, 37, "BS2.png"),
                CreateButton(21, 20, "B4.png"),
                CreateButton(22, 21, "B5.png"),
                CreateButton(23, 22, "B6.png"),
                CreateButton(33, 31, "Bp50.png"),
                CreateButton(31, 16, "B0.png"),
                CreateButton(26, 23, "B1.png"),
                CreateButton(27, 24, "B2.png"),
                CreateButton(28, 25, "B3.png"),
                CreateButton(32, 30, "Bm50.png")
            };
        }
    }
}

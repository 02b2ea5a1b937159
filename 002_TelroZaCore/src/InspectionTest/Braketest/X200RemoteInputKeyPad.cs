/*
 * Provides a KeyPad subclass whose buttons come in three lists: a five-entry group, a
 * fifteen-entry group, and the overridden GetButtonList, which returns nineteen of those twenty
 * entries in another order. Each list is rebuilt on every call through the inherited CreateButton,
 * which pairs an integer with an image file name. Because of this, nothing a caller does to a
 * returned list reaches later reads.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class X200RemoteInputKeyPad : KeyPad
    {
        /// <summary>
        /// Has no default values, so callers who want the 79 and 69 sizes use the parameterless
        /// constructor below.
        /// </summary>
        public X200RemoteInputKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension)
        {
        }

        public X200RemoteInputKeyPad() : base(79, 69)
        {
        }

        /// <summary>
        /// Each read calls GetButtonList1 and returns a fresh list, and the empty setter throws
        /// away any assigned value.
        /// </summary>
        public IList<KeyPadButton> ButtonList1 { get => GetButtonList1(); set { } }

        /// <summary>
        /// Makes the protected GetButtonList2 readable from outside the class, and its setter also
        /// ignores assignment.
        /// </summary>
        public IList<KeyPadButton> ButtonList2 { get => GetButtonList2(); set { } }

        public IList<KeyPadButton> GetButtonList1()
        {
            return new List<KeyPadButton>()
            {
                CreateButton(8, "BMM.png"),
                CreateButton(9, "BN.png"),
                CreateButton(2, "BStop.png"),
                CreateButton(26, "BP.png"),
                CreateButton(10, "BD.png")
            };
        }

        /// <summary>
        /// The image names fall into three runs of five, with B7–B9, then B4–B6, then B0–B3 placed
        /// inside each run.
        /// </summary>
        protected IList<KeyPadButton> GetButtonList2()
        {
            return new List<KeyPadButton>()
            {
                CreateButton(30, "BW.png"),
                CreateButton(17, "B7.png"),
                CreateButton(18, "B8.png"),
                CreateButton(19, "B9.png"),
                CreateButton(33, "BJ.png"),
                CreateButton(31, "BX.png"),
                CreateButton(20, "B4.png"),
                CreateButton(21, "B5.png"),
                CreateButton(22, "B6.png"),
                CreateButton(32, "BK.png"),
                CreateButton(16, "B0.png"),
                CreateButton(23, "B1.png"),
                CreateButton(24, "B2.png"),
                CreateButton(25, "B3.png"),
                CreateButton(5, "BY.png")
            };
        }

        /// <summary>
        /// Holds every entry of the two groups above except the one built from 32 and BK.png, and
        /// ends with the digit images from B0 to B9 in ascending order.
        /// </summary>
        protected override IList<KeyPadButton> GetButtonList()
        {
            return new List<KeyPadButton>()
            {
                CreateButton(8, "BMM.png"),
                CreateButton(9, "BN.png"),
                CreateButton(2, "BStop.png"),
                CreateButton(10, "BD.png"),
                CreateButton(30, "BW.png"),
                CreateButton(33, "BJ.png"),
                CreateButton(31, "BX.png"),
                CreateButton(5, "BY.png"),
                CreateButton(26, "BP.png"),
                CreateButton(16, "B0.png"),
                CreateButton(23, "B1.png"),
                CreateButton(24, "B2.png"),
                CreateButton(25, "B3.png"),
                CreateButton(20, "B4.png"),
                CreateButton(21, "B5.png"),
                CreateButton(22, "B6.png"),
                CreateButton(17, "B7.png"),
                CreateButton(18, "B8.png"),
                CreateButton(19, "B9.png")
            };
        }
    }
}

/*
 * Provides a KeyPad subclass with a fixed set of twenty-five buttons, each made by the inherited
 * CreateButton from an integer and an image file name. The border and image sizes it hands to the
 * base constructor are 79 and 69 unless a caller passes other values.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class X200RemoteCtrlKeyPad : KeyPad
    {
        /// <summary>
        /// Both parameters are optional, but a call with no arguments binds to the parameterless
        /// constructor below, because C# prefers an overload that needs no default values; either
        /// path passes 79 and 69.
        /// </summary>
        public X200RemoteCtrlKeyPad(int borderDimension = 79, int imageDimension = 69) : base(borderDimension, imageDimension)
        {
        }

        public X200RemoteCtrlKeyPad() : base(79, 69)
        {
        }

        /// <summary>
        /// Builds a new list on every call, so callers never share one instance, and the returned
        /// order is the order written here.
        /// </summary>
        protected override IList<KeyPadButton> GetButtonList()
        {
            return new List<KeyPadButton>()
            {
                CreateButton(11, "BA.png"),
                CreateButton(13, "BB.png"),
                CreateButton(2, "BStop.png"),
                CreateButton(12, "BC.png"),
                CreateButton(10, "BD.png"),
                CreateButton(15, "BE.png"),
                CreateButton(38, "BF.png"),
                CreateButton(0, "BG.png"),
                CreateButton(1, "BH.png"),
                CreateButton(14, "BI.png"),
                CreateButton(33, "BJ.png"),
                CreateButton(32, "BK.png"),
                CreateButton(36, "BL.png"),
                CreateButton(8, "BMM.png"),
                CreateButton(9, "BN.png"),
                CreateButton(28, "BO.png"),
                CreateButton(26, "BP.png"),
                CreateButton(37, "BR.png"),
                CreateButton(3, "BS.png"),
                CreateButton(27, "BT.png"),
                CreateButton(4, "BU.png"),
                CreateButton(29, "BV.png"),
                CreateButton(5, "BY.png"),
                CreateButton(41, "BZ.png"),
                CreateButton(45, "BABC123.png")
                
            };
        }
        
    }
}

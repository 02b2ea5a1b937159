/*
 * Overrides GetButtonList to supply KeyPad with four buttons built from the J, K, Hold and Reset
 * images, each created with 45 as its second argument; a new list is built on every call.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class SpeedometerKeyPad : KeyPad
    {
        public SpeedometerKeyPad(int borderDimension, int imageDimension) : base(borderDimension, imageDimension) { }

        /// <summary>
        /// The parameterless form uses 79 for the border dimension and 69 for the image dimension.
        /// </summary>
        public SpeedometerKeyPad() : base(79, 69) { }

        protected override IList<KeyPadButton> GetButtonList()
        {
            return new List<KeyPadButton>()
            {
                    CreateButton(10, 45, "BJ.png"),
                    CreateButton(11, 45, "BK.png"),
                    CreateButton(44, 45, "BHold.png"),
                    CreateButton(43, 45, "BReset.png")
            };
        }
    }
}

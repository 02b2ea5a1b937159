/*
 * Keeps keypad buttons keyed by their Command; Add(item) throws ArgumentException when that
 * Command is already present.
 */
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    public class ButtonList: Dictionary<int, KeyPadButton>
    {
        public void Add(KeyPadButton item) {
            Add(item.Command, item);
        }
    }
}

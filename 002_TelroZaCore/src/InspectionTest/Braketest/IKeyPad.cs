using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// This is used by the test machine. Test machine can hold up to eight buttons.
    /// We are extending this to twelve
    /// </summary>
    public interface IKeyPad
    {
        /// <summary>
        /// The tester holds up to eight buttons. This list may hold up to twelve.
        /// </summary>
        IList<KeyPadButton> ButtonList { get; }
    }
}

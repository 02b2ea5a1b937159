using System;
using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    ///  Cross cutting implementation that edit the behaviour of a keypad. I.e. enablning & adding new buttons
    /// </summary>
    public interface IGuideCommandHandler
    {
        /// <summary>
        /// Applies the quick commands to the keypad.
        /// </summary>
        void ApplyQuickCommands();

        /// <summary>
        /// Takes an object, so the caller must pass a value the implementation recognises.
        /// </summary>
        void AddRemoveQuickCommand(Object command);

        /// <summary>
        /// Returns the guide commands as int codes.
        /// </summary>
        List<int> GetGuideCommandsAsIntList();

        /// <summary>
        /// Resets the handler.
        /// </summary>
        void Reset();

        /// <summary>
        /// Runs x210 when recieving 0x60 protocol
        /// </summary>
        /// <param name="data"></param>
        void UpdateGuide(byte[] data);
    }
}

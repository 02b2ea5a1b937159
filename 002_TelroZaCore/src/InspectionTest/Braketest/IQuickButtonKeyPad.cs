using System.Collections.Generic;

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// A keypad whose int quick commands are added, removed, reset or replaced.
    /// </summary>
    public interface IQuickButtonKeyPad : IKeyPad
    {
        void ApplyDefault();

        void Add(int command);

        void Remove(int command);

        List<int> QuickCommands { get; set; }
    }
}

namespace TelroZa.Core.InspectionTest.Braketest
{
    /// <summary>
    /// A keypad whose stop button can be included in the swipe list.
    /// </summary>
    public interface IButtonPaletteKeyPad : IKeyPad
    {
        /// <summary>
        /// If we want to include a stop button in the swipe change list... X210<br/>
        /// Also configured by user in Settings Page...
        /// </summary>
        bool IncludeStop { get; set; }
    }
}

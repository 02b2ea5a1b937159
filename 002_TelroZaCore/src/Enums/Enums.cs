namespace TelroZa.Core.Enums
{
    /// <summary>
    /// 0 means scanning is off, so a default value is "not active".
    /// </summary>
    public enum AutomaticScanDirection
    {
        AutomaticScanNotActive = 0,
        CounterClockWise = 1,
        ClockWise = 2
    }

    /// <summary>
    /// ManualEntry is 0, so a default value means no scanner.
    /// </summary>
    public enum TyreScannerType
    {
        ManualEntry = 0,
        Handheld = 1,
        InGround = 2
    }

    /// <summary>
    /// mm is 0 and is the default unit.
    /// </summary>
    public enum TyreScannerUnits
    {
        mm = 0,
        Inches = 1
    }

    /// <summary>
    /// masterdetail is 0 and is the default layout.
    /// </summary>
    public enum WindowType
    {
        masterdetail = 0,
        master = 1,
        detail = 2,
        /// <summary>
        /// No window type given: master and detail are both shown, as in masterdetail.
        /// </summary>
        undefined = masterdetail,
        /// <summary>
        /// How the rename page is opened: as a modal window on a tablet, where master and detail
        /// fit side by side, and as a dialog on a phone, which starts on the master list and
        /// moves to the detail.
        /// </summary>
        ModalWindow = masterdetail,
        Dialog = master
    }
}

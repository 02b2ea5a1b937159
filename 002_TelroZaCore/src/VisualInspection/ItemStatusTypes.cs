namespace TelroZa.Core.VisualInspection
{
    /// <summary>
    /// Status of a visual inspection template as the station keeps it. The values are the station's
    /// status bytes: Started is the value sent when a template is opened (as TestStatusChange
    /// Started), Verified the value read back for a template that is done.
    /// </summary>
    public enum ItemStatusTypes : byte
    {
        Started = 1,
        Verified = 4
    }
}

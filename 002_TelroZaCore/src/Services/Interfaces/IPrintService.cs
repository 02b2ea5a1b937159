namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// The platform's printing. No shared code prints through it yet, so it has no members.
    /// </summary>
    public interface IPrintService
    {
    }
}

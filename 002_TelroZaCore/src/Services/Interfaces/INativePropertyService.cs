namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// The platform's native properties. No shared code reads them yet, so it has no members.
    /// </summary>
    public interface INativePropertyService
    {
    }
}

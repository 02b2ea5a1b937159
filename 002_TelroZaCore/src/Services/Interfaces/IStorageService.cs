using System.Threading.Tasks;


namespace TelroZa.Core.Services.Interfaces
{
    // Interface for storageservice. Used to define methods that exists on all supported platforms (Xamarin, Maui...)
    public interface IStorageService
    {
        // Simple way to save files to the data folder.
        Task<string> GetPathForFileAsync(string file);
        Task<bool> FileExists(string file);
        Task<string> CreateOrReplaceFileAsync(string file);
        /// <summary>
        /// The first argument is the source file and the second the destination copy.
        /// </summary>
        Task CopyDemoDatabase(string orgFilename, string demoFilename);
        Task CopyLiveDatabase(string orgFilename, string demoFilename);
        Task SaveByteArrayAsync(string fileName, byte[] data);
        /// <summary>
        /// Fills the caller's array in place, so size data before the call; false means nothing was
        /// loaded.
        /// </summary>
        Task<bool> LoadByteArrayAsync(string fileName, byte[] data);
        Task SaveInt16ArrayAsync(string fileName, ushort[] data);
        /// <summary>
        /// Same in-place contract as LoadByteArrayAsync, for ushort data.
        /// </summary>
        Task<bool> LoadInt16ArrayAsync(string fileName, ushort[] data);
    }
}

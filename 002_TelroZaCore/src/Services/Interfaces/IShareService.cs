using TelroZa.Core.Models;
using System.Threading.Tasks;

namespace TelroZa.Core.Services.Interfaces
{
    /// <summary>
    /// Interface for sharing. Used to define methods that exists on all supported platforms (Xamarin, Maui...).
    /// </summary>
    public interface IShareService
    {
        /// <summary>
        /// Allows you to share binary content with other applications.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="shareOptions"></param>
        void SendBinaryAttachment(byte[] buffer, ShareOptions shareOptions);

        /// <summary>
        /// Allows you to share a string with other applications.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="shareOptions"></param>
        void SendTextAttachment(string text, ShareOptions shareOptions);

        /// <summary>
        /// Allows you to share a file with other applications.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="shareOptions"></param>
        void SendFile(string filename, ShareOptions shareOptions);

        /// <summary>
        /// Allows you to write a byte array to a file.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="filename"></param>
        Task<string> WriteArrayToFile(byte[] data, string filename);

        /// <summary>
        /// Allows you to read a byte array from a file
        /// </summary>
        /// <param name="data"></param>
        /// <param name="filePath"></param>
        public bool ReadArrayFromFile(ref byte[] data, string filePath);
    }
}

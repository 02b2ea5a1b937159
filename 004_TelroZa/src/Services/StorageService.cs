/*
 * Stores and loads files under the local application data folder. It copies databases, creates
 * files, checks that files exist, and reads or writes byte and ushort arrays. Every file name
 * given is joined to that folder, except the target of CopyDemoDatabase, which is used as passed.
 * Several methods are marked async but contain no await, so they run synchronously on the caller's
 * thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TelroZa.Core.Services.Interfaces;

namespace TelroZa.Services
{
    public class StorageService : IStorageService
    {
        public object FileSystem { get; private set; }

        private readonly string localFolder;

        public StorageService()
        {
            localFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        }

        // File access functions

        public async Task CopyLiveDatabase(string orgFilename, string demoFilename)
        {
            // File.Copy without overwrite throws if the target already exists, and the error
            // reaches the caller through the returned task.
            System.IO.File.Copy(Path.Combine(localFolder, orgFilename), Path.Combine(localFolder, demoFilename));
        }

        public async Task CopyDemoDatabase(string orgFilename, string demoFilename)
        {
            // Resource names are this prefix followed by orgFilename, looked up in the assembly
            // that holds CoreControl; a missing resource leaves bTemp null and nothing is written.
            string sPrefix = "TelroZa.Droid.Assets.";

            var assembly = typeof(TelroZa.Core.AppControl.CoreControl).GetTypeInfo().Assembly;
            byte[] bTemp = null;

            using (var stream = assembly.GetManifestResourceStream(sPrefix + orgFilename))
            {
                if (stream != null)
                {
                    long imageLength = stream.Length;
                    bTemp = new byte[imageLength];
                    stream.Read(bTemp, 0, (int)imageLength);
                }
            }
            try
            {
                if (bTemp != null)
                {
                    // demoFilename is not joined to localFolder here, and any write error is
                    // swallowed.
                    System.IO.File.WriteAllBytes(demoFilename, bTemp);
                }
            }
            catch (Exception ex) { }
        }

        public async Task<string> CreateOrReplaceFileAsync(string file)
        {
            string path = Path.Combine(localFolder, file);
            // File.Create truncates an existing file to zero length, and disposing closes the
            // handle at once so callers can open the path.
            System.IO.File.Create(path).Dispose();
            return path;
        }

        public async Task<bool> FileExists(string file)
        {
            return await Task.Run(() =>
            {
                return System.IO.File.Exists(Path.Combine(localFolder, file));
            });
        }

        public async Task<string> GetPathForFileAsync(string file)
        {
            // A missing file gives an empty string, not null.
            if (await FileExists(file))
                return Path.Combine(localFolder, file);
            else
                return String.Empty;
        }

        public async Task SaveByteArrayAsync(string fileName, byte[] data)
        {
            await Task.Run(() =>
            {
                System.IO.File.WriteAllBytes(Path.Combine(localFolder, fileName), data);
            });
        }

        /// <summary>
        /// Fills the caller's array in place with the file contents, copying at most data.Length
        /// bytes.
        /// </summary>
        public async Task<bool> LoadByteArrayAsync(string fileName, byte[] data)
        {
            try
            {
                if (await FileExists(fileName))
                {
                    var fileData = await Task.Run(() =>
                    {
                        return System.IO.File.ReadAllBytes(Path.Combine(localFolder, fileName));
                    });
                    // For example a 10-byte file and a 4-byte array copy 4 bytes and still return
                    // true; an empty file returns false.
                    Array.Copy(fileData, data, Math.Min(fileData.Length, data.Length));
                    return fileData.Length > 0;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task SaveInt16ArrayAsync(string fileName, ushort[] data)
        {
            using (var myBW = new System.IO.BinaryWriter(System.IO.File.Open(System.IO.Path.Combine(localFolder, fileName), System.IO.FileMode.OpenOrCreate)))
            {
                // Writes each ushort as two raw bytes in the machine's byte order, with no length
                // header, so LoadInt16ArrayAsync relies on the caller's array size.
                myBW.Write(MemoryMarshal.AsBytes<ushort>(data));
            }
        }

        public async Task<bool> LoadInt16ArrayAsync(string fileName, ushort[] data)
        {
            try
            {
                if (await FileExists(fileName))
                {
                    using (var myBR = new System.IO.BinaryReader(System.IO.File.Open(System.IO.Path.Combine(localFolder, fileName), System.IO.FileMode.Open)))
                    {
                        // Reads straight into the array's bytes in place with one Read call; the
                        // result only shows that the file exists and the array is non-empty, not
                        // how much was read.
                        myBR.Read(MemoryMarshal.AsBytes<ushort>(data));
                    }
                    return data.Length > 0;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}

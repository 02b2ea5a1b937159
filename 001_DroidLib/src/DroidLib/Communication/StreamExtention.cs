using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace DroidLib.Communication
{
    public static class StreamExtention
    {
        // The builtin WriteAsync doesn't write, or perhaphs the buffer is not flushed.
        public static async Task WriteAndFlushAsync(this Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
            await stream.FlushAsync();
        }
        public static async Task WriteAndFlushAsync(this Stream stream, int message)
        {
            // The int is sent as 4 bytes in platform byte order, which is little-endian on Android
            // devices.
            byte[] bytes = System.BitConverter.GetBytes(message);
            stream.Write(bytes, 0, bytes.Length);
            await stream.FlushAsync();
        }
        public static async Task WriteAndFlushAsync(this Stream stream, string message)
        {
            // ASCII encoding turns every non-ASCII character into '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            stream.Write(bytes, 0, bytes.Length);
            await stream.FlushAsync();
        }

        /// <summary>
        /// Reads until the other end closes the stream or a read fails, and hands each chunk read
        /// on as an array of its own.
        /// </summary>
        public static async Task ReadUntilClosedAsync(this Stream stream, int bufferSize, Action<byte[]> received)
        {
            byte[] buffer = new byte[bufferSize];
            while (true)
            {
                int read;
                try
                {
                    read = await stream.ReadAsync(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    read = 0;
                }
                if (read <= 0)
                {
                    return;
                }
                byte[] chunk = new byte[read];
                Array.Copy(buffer, chunk, read);
                received(chunk);
            }
        }
    }
}

using System.IO;

namespace Talnerex.TradeCensus.Mobile.Helpers
{
    /// <summary>
    /// Helper utility class used for picture functionality
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// Method used for converting stream to byte array
        /// </summary>
        /// <param name="input">File stream</param>
        /// <returns></returns>
        public static byte[] ConvertStreamToByteArray(Stream input)
        {
            // Reads in 16 KB chunks until Read returns 0, so streams of unknown length work; an
            // empty stream gives an empty array.
            var buffer = new byte[16 * 1024];
            using (var ms = new MemoryStream())
            {
                int read;
                // Reads from the stream's current position, and the caller keeps ownership of the
                // input stream.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

    }
}

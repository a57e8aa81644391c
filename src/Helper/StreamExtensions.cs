using System.IO;

namespace evrilix.Reporting.Web
{
    internal static class StreamExtensions
    {
        /// <summary>
        /// Reads the whole stream, from its start where it can seek, into a byte array. A stream that
        /// cannot be read throws, as Stream.CopyTo does.
        /// </summary>
        internal static byte[] ReadAsByteArray(this Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}

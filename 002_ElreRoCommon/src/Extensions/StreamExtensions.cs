/*
 * Reads stream bytes either whole or as a sample of three 16 KB blocks taken from the start,
 * middle and end, for cheap content fingerprints.
 */
using System.IO;
using System.Linq;

namespace ElreRo.Common.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads from the current position in 16 KB chunks until Read returns 0.
        /// </summary>
        public static byte[] ReadFully(this Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Needs a seekable stream, since it uses Length and Position; a null stream gives an empty
        /// array.
        /// </summary>
        public static byte[] ReadPartial(this Stream input)
        {
            if (input == null)
                return new byte[] { };
            // Streams under 504857 bytes are read whole from the start, so the middle and end
            // samples always have positive offsets.
            if (input.Length < 504857) // I think it is faster to read full file if size is too small
            {
                input.Position = 0;
                return input.ReadFully();
            }
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                long streamPos = 0;
                if (input == null)
                    return ms.ToArray();
                input.Position = 0;
                int read;
                //start
                if ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                //middle
                streamPos = (input.Length / 2) - (buffer.Length);
                input.Seek(streamPos, SeekOrigin.Begin);
                if (streamPos > 0)
                {
                    if ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                }
                //end
                streamPos = input.Length - (buffer.Length);
                input.Seek(streamPos, SeekOrigin.Begin);
                if (streamPos > 0)
                {
                    if ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                }
                return ms.ToArray();
            }
        }
    }
}

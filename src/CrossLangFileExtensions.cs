/*
 * Adds a Skip extension that moves a stream forward by a byte count. Seekable streams just advance
 * Position; other streams are read and discarded in 1024-byte pieces until the count is used up or
 * the stream ends.
 */
using System;
using System.IO;
using System.Linq;

namespace CrossLangDevStudio
{
    public static class CrossLangFileExtensions
    {
        public static void Skip(this Stream strm, long bytes)
        {
            byte[] skipData = new byte[1024];

            if (strm.CanSeek)
            {
                strm.Position += bytes;
                return;
            }

            do
            {
                int read = strm.Read(skipData, 0, (int)Math.Min(bytes, skipData.Length));
                if (read == 0)
                    return;

                bytes -= read;
            } while (bytes != 0);
        }
    }
}

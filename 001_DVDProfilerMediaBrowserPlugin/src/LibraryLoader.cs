using System;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Compression;
using System.Reflection;


namespace DVDProfiler_MediaBrowser_Plugin
{
    /// <summary>
    /// Unpacks gzip-compressed resources embedded in this assembly onto disk.
    /// </summary>
    public class LibraryLoader
    {
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Any failure while writing target is swallowed, so callers cannot tell from this call
        /// whether target exists afterwards.
        /// </summary>
        public static void Extract(string name,string target)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                // leaveOpen is true, so the resource stream is closed by the using block rather
                // than by the gzip wrapper.
                using (GZipStream gzStream = new GZipStream(stream, CompressionMode.Decompress, true))
                {
                    try
                    {
                        File.WriteAllBytes(target, ReadStream(gzStream, 0));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Reads to end of stream into an array of exactly the bytes read; an initial length below
        /// 1 becomes 32K.
        /// </summary>
        private static byte[] ReadStream(Stream stream,int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        // The buffer is exactly full here, so it is returned without the trimming
                        // copy.
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    // The probe byte goes into the first free slot, e.g. index 32768 of a buffer
                    // grown from 32768 to 65536.
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }
    }
}

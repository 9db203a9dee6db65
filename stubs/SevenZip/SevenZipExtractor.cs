// Stand-in for SevenZipSharp's SevenZipExtractor (no registry here serves SevenZipSharp).
// Only the members the project calls; the decoding is handed on to SharpCompress.
using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Compressors.LZMA;
using SharpCompress.Readers;

namespace SevenZip
{
    /// <summary>
    /// Reads LZMA data (5 property bytes, an 8-byte little-endian length that is all FF when
    /// unknown, then the compressed stream) and files out of a password-protected 7z archive.
    /// </summary>
    public class SevenZipExtractor : IDisposable
    {
        private readonly SevenZipArchive archive;

        public SevenZipExtractor(string archiveFullName, string password)
        {
            archive = SevenZipArchive.Open(archiveFullName, new ReaderOptions { Password = password });
        }

        /// <summary>
        /// Writes the archive's file of that name to the stream; a missing name throws.
        /// </summary>
        public void ExtractFile(string fileName, Stream stream)
        {
            var entry = archive.Entries.FirstOrDefault(e => !e.IsDirectory && string.Equals(e.Key.Replace('\\', '/'), fileName.Replace('\\', '/'), StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                throw new ArgumentOutOfRangeException("fileName", fileName, "The archive holds no such file.");
            }
            entry.WriteTo(stream);
        }

        public void Dispose()
        {
            archive.Dispose();
        }

        public static byte[] ExtractBytes(byte[] data)
        {
            using (MemoryStream input = new MemoryStream(data))
            using (MemoryStream output = new MemoryStream())
            {
                DecompressStream(input, output, data.Length, null);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Decompresses inLength bytes of LZMA data from inStream into outStream.
        /// The progress handler is not raised.
        /// </summary>
        public static void DecompressStream(Stream inStream, Stream outStream, int inLength, EventHandler<EventArgs> codeProgressEvent)
        {
            byte[] properties = ReadExactly(inStream, 5);
            long outSize = BitConverter.ToInt64(ReadExactly(inStream, 8), 0);
            if (outSize == 0)
            {
                // SharpCompress would take a zero length as unknown and look for an end marker.
                return;
            }
            Decoder decoder = new Decoder();
            decoder.SetDecoderProperties(properties);
            decoder.Code(inStream, outStream, inLength - 13, outSize, null);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("The LZMA header is cut short.");
                }
                read += n;
            }
            return buffer;
        }
    }
}

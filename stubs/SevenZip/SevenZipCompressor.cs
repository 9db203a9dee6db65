// Stand-in for SevenZipSharp's SevenZipCompressor (no registry here serves SevenZipSharp).
// Only the member the project calls; the encoding is handed on to SharpCompress.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    public class SevenZipCompressor
    {
        /// <summary>
        /// LZMA data in the form SevenZipExtractor.ExtractBytes reads: 5 property bytes, the
        /// 8-byte little-endian length, then the compressed stream.
        /// </summary>
        public static byte[] CompressBytes(byte[] data)
        {
            using (MemoryStream body = new MemoryStream())
            using (MemoryStream result = new MemoryStream())
            {
                LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(), false, body);
                encoder.Write(data, 0, data.Length);
                encoder.Close();

                result.Write(encoder.Properties, 0, encoder.Properties.Length);
                result.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
                byte[] compressed = body.ToArray();
                result.Write(compressed, 0, compressed.Length);
                return result.ToArray();
            }
        }
    }
}

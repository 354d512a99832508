/*
 * Converts text to and from a compact string form. UTF-8 bytes are GZip-compressed and
 * Base64-encoded, and DecodeAndUnzip reverses those steps, so DecodeAndUnzip(ZipAndEncode(s))
 * returns s.
 */
namespace RtmsApp.Common
{
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    public static class SavedDataHelpers
    {
        public static string ZipAndEncode(string str)
        {
            return System.Convert.ToBase64String(Zip(str));
        }

        public static byte[] Zip(string str)
        {
            using (var srcMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                using (var dstMemoryStream = new MemoryStream())
                {
                    // The GZipStream is disposed before ToArray is read so its remaining
                    // compressed data and trailer are written; reading dstMemoryStream inside this
                    // block would give truncated output.
                    using (var stream = new GZipStream(dstMemoryStream, CompressionMode.Compress))
                    {
                        srcMemoryStream.CopyTo(stream);
                    }
                    return dstMemoryStream.ToArray();
                }
            }
        }

        public static string DecodeAndUnzip(string str)
        {
            // Text that is not valid Base64 throws FormatException, and bytes that are not GZip
            // data throw InvalidDataException from the decompressing stream.
            return Unzip(System.Convert.FromBase64String(str));
        }

        public static string Unzip(byte[] bytes)
        {
            using (var srcMemoryStream = new MemoryStream(bytes))
            {
                using (var dstMemoryStream = new MemoryStream())
                {
                    using (var stream = new GZipStream(srcMemoryStream, CompressionMode.Decompress))
                    {
                        stream.CopyTo(dstMemoryStream);
                    }
                    return Encoding.UTF8.GetString(dstMemoryStream.ToArray());
                }
            }
        }
    }
}

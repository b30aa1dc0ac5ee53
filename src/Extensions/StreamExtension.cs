/*
 * Computes MD5 digests of streams and byte arrays, returned either as raw bytes or as lowercase
 * hex text built by ByteToString.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace WELSAREX.Web.SelfHosted.Extensions
{
    public static class StreamExtension
    {
        public static byte[] GetMd5HashByte(this Stream input, long startPositoin = 0)
        {
            // Seeks to startPositoin first, so the stream must support seeking; hashing then reads
            // to the end.
            input.Position = startPositoin;
                using (var md5 = MD5.Create())
                {
                    return md5.ComputeHash(input);
                }
        }
        public static byte[] GetMd5HashByte(this byte[] input)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(input);
            }
        }
        public static string GetMd5Hash(this Stream input)
        {
            // Always hashes from the start, whatever the caller's current position.
            input.Position = 0;
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(input);
                    return ByteToString(hash);
                }
        }
        public static string ByteToString(this byte[] input)
        { 
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, e.g. 10 gives "0a", so a 16-byte MD5
                // digest yields 32 characters.
                sb.Append(input[i].ToString("x2"));
            }
            return sb.ToString();
        }
        public static string GetMd5Hash(this byte[] input)
        {
                using (var md5 = MD5.Create())
                {
                    var hash = md5.ComputeHash(input);
                    return ByteToString(hash);
                }
        }
    }
}

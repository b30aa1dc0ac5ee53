/*
 * Reduces any string to a ten-digit decimal code taken from its SHA-256 hash, so equal inputs
 * always give the same code.
 */
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace WELSAREX.Web.SelfHosted.Services
{

    public static class CheckSumCalculator
    {
        public static string GenerateCheckSum(string input)
        {
            // Create a SHA256 hash object
            using var sha256Hash = SHA256.Create();

            // Compute the hash bytes
            byte[] hashBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Convert hash bytes to a BigInteger
            BigInteger hashValue = new BigInteger(hashBytes);
            // The BigInteger constructor reads the bytes as a signed little-endian value, so some
            // hashes come out negative. Abs keeps the remainder non-negative, and D10 pads it to
            // exactly ten digits.
            hashValue = BigInteger.Abs(hashValue);

            // Take the last 10 digits
            string result = (hashValue % 10000000000).ToString("D10");
            return result;
        }
    }
}

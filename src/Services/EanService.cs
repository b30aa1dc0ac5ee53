/*
 * Computes the check digit of EAN-style codes: from twelve digits for a thirteen-digit code, or
 * from six digits for a seven-digit code. Both methods weight the digits 1, 3, 1, 3 from the left
 * and throw on a wrong length or a non-digit character.
 */
using System;

namespace WELSAREX.Web.SelfHosted.Services
{
    public static class EanService
    {
        public static int CalculateChecksum(string code)
        {
            if (code == null || code.Length != 12)
            {
                throw new ArgumentException("Code length should be 12, i.e. excluding the checksum digit");
            }

            var evenSum = 0;
            for (int counter = 0; counter < 12; counter++)
            {
                if (!int.TryParse(code[counter].ToString(), out var digit))
                {
                    throw new ArgumentException("Invalid character encountered in specified code.");
                }

                // Digits at even indexes count once and digits at odd indexes count three times.
                // For 400638133393 the sum is 20 + 3×23 = 89, giving a check digit of 10 − 9 = 1.
                evenSum += counter % 2 == 0 ? digit : digit * 3;
            }

            var checkSumValue = 10 - (evenSum % 10);
            // The last modulo turns 10 into 0 when the weighted sum is already a multiple of 10.
            return checkSumValue % 10;
        }

        public static int CalculateChecksum7Digits(string code)
        {
            if (code == null || code.Length != 6)
            {
                throw new ArgumentException("Code length should be 6, i.e. excluding the checksum digit");
            }

            var evenSum = 0;
            for (int counter = 0; counter < 6; counter++)
            {
                if (!int.TryParse(code[counter].ToString(), out var digit))
                {
                    throw new ArgumentException("Invalid character encountered in specified code.");
                }

                // Same weighting over six digits. For 999957 the sum is 23 + 3×25 = 98, so the
                // check digit is 2.
                evenSum += counter % 2 == 0 ? digit : digit * 3;
            }

            var checkSumValue = 10 - (evenSum % 10);
            return checkSumValue % 10;
        }
    }
}

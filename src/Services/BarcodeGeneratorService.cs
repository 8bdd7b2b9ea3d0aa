/*
 * Produces a random 4- or 6-digit numeric code that the caller's isUsed predicate reports as free.
 * The lower bounds 1000 and 100000 keep the first digit nonzero, so the string length always
 * equals digits.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace AlnoNor.Services
{
    public static class BarcodeGeneratorService
    {
        public static string GenerateUniqueNumericCode(int digits, Func<string, bool> isUsed)
        {
            if (digits is not (4 or 6))
            {
                throw new ArgumentOutOfRangeException(nameof(digits), "Поддерживаются коды из 4 или 6 цифр.");
            }

            if (isUsed == null)
            {
                throw new ArgumentNullException(nameof(isUsed));
            }

            var smallest = digits == 4 ? 1000 : 100000;
            var exclusiveLargest = digits == 4 ? 10000 : 1000000;

            // Randomized attempts are fast while space is free; the ordered scan below
            // guarantees an answer until every numeric code of this length is used.
            for (var attempt = 0; attempt < 512; attempt++)
            {
                var value = RandomNumberGenerator.GetInt32(smallest, exclusiveLargest);
                var candidate = value.ToString();
                if (!isUsed(candidate))
                {
                    return candidate;
                }
            }

            // Scans from a random start and wraps around. With 4 digits, size is 9000; starting at
            // 9998, offsets 0, 1 and 2 give 9998, 9999 and then 1000.
            var start = RandomNumberGenerator.GetInt32(smallest, exclusiveLargest);
            var size = exclusiveLargest - smallest;
            for (var offset = 0; offset < size; offset++)
            {
                var value = smallest + ((start - smallest + offset) % size);
                var candidate = value.ToString();
                if (!isUsed(candidate))
                {
                    return candidate;
                }
            }

            // Reached only when all 9000 or all 900000 codes of that length are in use.
            throw new InvalidOperationException(UiLocalizationService.T("NoFreeBarcode"));
        }

        /// <summary>
        /// char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
        /// </summary>
        public static bool IsNumericCode(string value, int digits) =>
            !string.IsNullOrWhiteSpace(value) && value.Length == digits && value.All(char.IsDigit);
    }
}

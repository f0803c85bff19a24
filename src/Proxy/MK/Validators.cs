/*
 * Checks a Polish NIP tax number by its weighted check digit.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK
{
    public static class Validators
    {
        public static bool IsValidNIP(this string nip)
        {
            var weights = new[] { 6, 5, 7, 2, 3, 4, 5, 6, 7 };

            // Only exactly ten characters pass this check.
            if (nip.Length != 10)
                return false;

            // calc control number
            var crc = CalculateCrc(nip, weights);
            // The weighted sum of the first nine digits, mod 11, must equal the tenth digit. For
            // "1234563218" the sum is 118, and 118 % 11 = 8 matches the last digit.
            var rest = crc % 11;
            // A remainder of 10 matches no check digit.
            if (rest == 10) return false;
            var crcExpected = int.Parse(nip[nip.Length - 1].ToString());

            return rest == crcExpected;
        }

        /// <summary>
        /// Sums weights[i + offset] times digit i over every character but the last.
        /// </summary>
        static int CalculateCrc(string input, int[] weights, int offset = 0)
        {
            int crc = 0;
            for (int i = 0; i < input.Length - 1; i++)
                crc += weights[i + offset] * int.Parse(input[i].ToString());

            return crc;
        }

    }
}

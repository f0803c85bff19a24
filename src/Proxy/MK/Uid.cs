/*
 * Builds random 10-character identifiers from digits and ASCII letters, drawing from one Random
 * seeded from the clock and shared by every call.
 */
using System;

namespace WeldeRia.MK.Ocr.Proxy.MK
{
    public static class Uid
    {
        private static Random random = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Generate a new UID of 10 characters, a mix of letters and digits.
        /// </summary>
        public static string NewUid()
        {
            char[] characters = new char[10];
            for (int j = 0; j < 10; j++)
            {
                // Values 0–61 map to '0'–'9', 'A'–'Z' and 'a'–'z' in that order, e.g. 12 gives 'C'
                // and 40 gives 'e'.
                int rndx = random.Next(0, 62);
                if ((rndx >= 0) && (rndx <= 9))
                    characters[j] = (char)(48 + rndx);
                else if ((rndx >= 10) && (rndx <= 35))
                    characters[j] = (char)(65 + rndx - 10);
                else if ((rndx >= 36) && (rndx <= 61))
                    characters[j] = (char)(97 + rndx - 36);
            }
            return new string(characters);
        }

    }
}

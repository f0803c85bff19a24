/*
 * Spells out a whole number from 1 to 2000 in Polish words by splitting it into a thousands part
 * and then hundreds, tens and units, each looked up in a table indexed by its digit. Numbers from
 * 10 to 19 take a single word from the teens table.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Polish cardinal numbers written in words, as amounts are spelled out on invoices.
    /// </summary>
    public static class Numbers
    {
        private static readonly string[] units = { "", "jeden", "dwa", "trzy", "cztery", "pięć", "sześć", "siedem", "osiem", "dziewięć" };

        private static readonly string[] teens = { "dziesięć", "jedenaście", "dwanaście", "trzynaście", "czternaście", "piętnaście", "szesnaście", "siedemnaście", "osiemnaście", "dziewiętnaście" };

        /// <summary>
        /// Indexes 0 and 1 are empty because numbers below 20 come from units or teens.
        /// </summary>
        private static readonly string[] tens = { "", "", "dwadzieścia", "trzydzieści", "czterdzieści", "pięćdziesiąt", "sześćdziesiąt", "siedemdziesiąt", "osiemdziesiąt", "dziewięćdziesiąt" };

        private static readonly string[] hundreds = { "", "sto", "dwieście", "trzysta", "czterysta", "pięćset", "sześćset", "siedemset", "osiemset", "dziewięćset" };

        /// <summary>
        /// Lower case, for 1 to 2000: 123 gives "sto dwadzieścia trzy", 2000 "dwa tysiące".
        /// </summary>
        public static string NumberInWords(int number)
        {
            if (number < 1 || number > 2000)
            {
                throw new ArgumentOutOfRangeException("number");
            }

            var words = new List<string>();
            if (number >= 1000)
            {
                words.Add(number >= 2000 ? "dwa tysiące" : "tysiąc");
                // Only the remainder below 1000 goes on, so 1015 continues as 15.
                number %= 1000;
            }

            // A zero hundreds digit adds an empty string, which the final filter removes.
            words.Add(hundreds[number / 100]);
            number %= 100;
            // Here 15 gives teens[5], so 1015 becomes "tysiąc piętnaście".
            if (number >= 10 && number < 20)
            {
                words.Add(teens[number - 10]);
            }
            else
            {
                words.Add(tens[number / 10]);
                words.Add(units[number % 10]);
            }

            // For 2000 the hundreds, tens and units entries are all empty, which leaves only "dwa
            // tysiące".
            return string.Join(" ", words.FindAll(o => o.Length > 0));
        }
    }
}

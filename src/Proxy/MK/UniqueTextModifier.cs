/*
 * Makes a text distinct from a set of existing texts by numbering it.
 */
namespace WeldeRia.MK.Ocr.Proxy.MK
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	public static class UniqueTextModifier
    {
        public static string FindUniqueText(string text, IEnumerable<string> existingTexts)
        {
            // Null or empty input gives null; text that matches no existing entry comes back
            // unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            if (existingTexts.Any(o => o == text))
            {
                var counter = 2;

                // Any trailing " (n)" is dropped and the next counter is added, starting from 2,
                // until no existing text matches exactly. With "Faktura" and "Faktura (2)" taken,
                // "Faktura" becomes "Faktura (3)".
                while (true)
                {
                    if (Regex.Match(text, " \\(\\d+\\)$").Success)
                    {
                        text = Regex.Replace(text, " \\(\\d+\\)$", "");
                    }

                    text += string.Format(" ({0})", counter++);

                    if (!existingTexts.Any(o => o == text))
                    {
                        return text;
                    }
                }
            }
            return text;
        }

    }
}

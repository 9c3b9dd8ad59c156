using System;
using System.Globalization;

namespace PAAServices
{
    public static class TextValidator
    {
        public static bool ContainsInvalidCharacters(string input)
        {
            // Returns true at the first offending character; an empty string gives false, and null
            // throws.
            foreach (char c in input)
            {
                UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(c);

                // IndexOf finds the first occurrence of the same char, so a repeated char is
                // checked at its first position; only a whole pair is read there, so a lone half
                // falls to the surrogate rule below.
                if (char.IsSurrogatePair(input, input.IndexOf(c)) && char.ConvertToUtf32(input, input.IndexOf(c)) >= 126976 && char.ConvertToUtf32(input, input.IndexOf(c)) <= 129791)
                    return true;

                if (uc == UnicodeCategory.Format)
                {
                    return true;
                }
                // Any surrogate half is rejected, so every character outside the basic plane fails
                // even beyond the range above.
                if (uc == UnicodeCategory.Surrogate)
                {
                    return true;
                }
                if (uc == UnicodeCategory.OtherSymbol)
                {
                    return true;
                }

                // Rejects the half-width and full-width forms block, 0xFF00 to 0xFFEF.
                if (c >= 65280 && c <= 65519)
                {
                    return true;
                }
    

            }
            return false;
        }
    }

}

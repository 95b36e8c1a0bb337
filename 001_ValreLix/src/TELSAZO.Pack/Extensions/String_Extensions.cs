using System.Text.RegularExpressions;
using TELSAZO.Pack.Data;

namespace TELSAZO.Pack.Extensions
{
    /// <summary>
    /// Extension helpers for names, identifiers and user text used by the plug-in.
    /// </summary>
    internal static class String_Extensions
    {
        /// <summary>Turns a '*'/'?' wildcard filter into an anchored regular expression.</summary>
        public static string ToWildCardPattern(this string value)
        {
            // Regex.Escape turns '*' and '?' into "\*" and "\?", so the escaped forms are what get
            // replaced: "A*.3dm" gives "^A.*\.3dm$".
            return "^" + Regex.Escape(value).Replace("\\*", ".*").Replace("\\?", ".") + "$";
        }

        /// <summary>Puts prefix and separator in front of the value, unless the prefix is empty or already there.</summary>
        public static string ApplyAlphaPrefix(this string value, string prefix, char separator)
        {
            // The separator is part of the check: with prefix "P", "P_1" is kept as is but "PX"
            // becomes "P_PX".
            if (string.IsNullOrEmpty(prefix) || value.StartsWith(prefix + separator))
                return value;

            return prefix + separator + value;
        }

        /// <summary>Applies the document's block name prefix.</summary>
        public static string ApplyDefaultPrefix(this string value)
        {
            return value.ApplyAlphaPrefix(ValreLixPlugIn.Instance.DocumentSettings.GetInstanceDefinitionNamePrefix(), '_');
        }

        /// <summary>
        /// Gives the next identifier: the trailing number or letters count up with carry and keep their
        /// padding ("A-099" to "A-100", "P9" to "P10", "AZ" to "BA"); an empty value gives "1".
        /// </summary>
        public static string IncrementAlphaNumeric(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return "1";

            char[] chars = value.ToCharArray();
            int i = chars.Length - 1;
            // Only the trailing run of the last character's kind counts up, so "A9" gives "A10"
            // and the 'A' is untouched.
            bool digits = char.IsAsciiDigit(chars[i]);

            if (!digits && !char.IsAsciiLetter(chars[i]))
                return value + "1";

            for (; i >= 0 && (digits ? char.IsAsciiDigit(chars[i]) : char.IsAsciiLetter(chars[i])); i--)
            {
                char last = digits ? '9' : char.IsUpper(chars[i]) ? 'Z' : 'z';
                if (chars[i] != last)
                {
                    chars[i]++;
                    return new string(chars);
                }
                // Letters wrap to 'A' or 'a' (last - 25) and keep their case; digits wrap to '0'.
                // The loop then carries into the next character.
                chars[i] = digits ? '0' : (char)(last - 25);
            }

            // Reached only when the whole run was at its maximum. A digit run gains a leading '1'
            // ("99" to "100"); a letter run gains a copy of its reset first letter ("ZZ" to
            // "AAA").
            char carry = digits ? '1' : chars[i + 1];
            return new string(chars, 0, i + 1) + carry + new string(chars, i + 1, chars.Length - i - 1);
        }

        /// <summary>Strips characters unsafe in file names and joins words with hyphens; null gives an empty text.</summary>
        public static string ToSafeFileName(this string value)
        {
            string safe = Regex.Replace(value ?? string.Empty, SettingDefaults.REGEX_SAFE_FILE_CHARACTER_PATTERN, string.Empty);
            // Trimming before the collapse keeps hyphens off the ends. Each run of whitespace
            // becomes a single hyphen.
            return Regex.Replace(safe.Trim(), @"\s+", "-");
        }

        /// <summary>A value for attribute user text: null or empty becomes a space, as an empty value would remove the key.</summary>
        public static string ToRhinoAttributeString(this string value)
        {
            return string.IsNullOrEmpty(value) ? " " : value;
        }
    }
}

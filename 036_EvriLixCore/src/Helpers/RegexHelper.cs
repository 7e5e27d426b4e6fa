/*
 * Checks an address string against a fixed e-mail pattern.
 */
using System.Text.RegularExpressions;

namespace EvriLix.Core.Helpers
{
    public static class RegexHelper
    {
        public static bool IsValidEmail(string value)
        {
            // Null and empty strings are rejected before matching. Otherwise the whole string must
            // match, since the pattern is anchored at both ends, and letter case is ignored.
            if (string.IsNullOrEmpty(value)) return false;

            const string pattern = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase);
        }
    }
}

using System.Text.RegularExpressions;

namespace EvriLix.Services
{
    public static class LockerIdService
    {
        /// <summary>
        /// Returns the path segment after "EvriLix\Volumes\", matched case-insensitively, e.g.
        /// "C:\EvriLix\Volumes\abc\x" gives "abc"; with no match it returns an empty string.
        /// </summary>
        public static string GetFromPath(string path)
        {
            const string pattern = @"EvriLix\\Volumes\\([^\\]*)";
            var regex = new Regex(pattern, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            var match = regex.Match(path);
            // A failed match still has its group 1 in the collection, with an empty value.
            return match.Groups.Count > 1 ? match.Groups[1].Value : string.Empty;
        }
    }
}

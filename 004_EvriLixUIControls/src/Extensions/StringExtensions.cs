/*
 * String helpers: ASCII byte conversion, and initials taken from an email's local part.
 */
using System.Text;

#nullable enable

namespace EvriLix.UIControls.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Use Encoding.ASCII.GetBytes() method in case of error with System.Text.Encoding
        /// </summary>
        public static byte[] ToBytes(this string? value)
        {
            // ASCII encoding turns each non-ASCII character into '?', and a null string throws
            // ArgumentNullException.
            return Encoding.ASCII.GetBytes(value);
        }

        public static string GetUserInitials(this string userEmail)
        {
            // Example: local part "first.last" gives "FL", "jo" gives "JO" and "j" gives "J".
            // Input without '@' throws, because IndexOf returns -1.
            var emailLocalPart = userEmail.Substring(0, userEmail.IndexOf('@')).Split('.');
            return emailLocalPart.Length > 1 ? $"{emailLocalPart[0].Substring(0, 1)}{emailLocalPart[1].Substring(0, 1)}".ToUpper()
                : emailLocalPart[0].Length > 1 ? emailLocalPart[0].Substring(0, 2).ToUpper() 
                : emailLocalPart[0].Substring(0, emailLocalPart[0].Length)
                .ToUpper();
        }
    }
}

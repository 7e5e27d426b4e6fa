using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace EvriLix.Core.Extensions
{
    public static class StringExtensions
    {
        private const string MiddleEllipsis = "...";

        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars()
            .Union(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' })
            .ToArray();

        /// <summary>
        /// The text's UTF-8 bytes, as they are signed and sealed.
        /// </summary>
        public static byte[] ToBytes(this string value) => Encoding.UTF8.GetBytes(value);

        /// <summary>
        /// The bytes of a Base64 text, as ToStringValue wrote them.
        /// </summary>
        public static byte[] Base64ToBinary(this string value) => Convert.FromBase64String(value);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool EqualsIgnoringCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static bool EqualsIgnoringCaseInvariantCulture(this string value, string other) =>
            string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);

        public static bool StartsWithInvariantCultureIgnoreCase(this string value, string prefix) =>
            value.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// A name longer than its kept start and end and the ellipsis between them.
        /// </summary>
        public static bool RequiresTruncatingMiddle(this string value, int startLength, int endLength) =>
            value != null && value.Length > startLength + endLength + MiddleEllipsis.Length;

        /// <summary>
        /// Keeps the first startLength and last endLength characters with an ellipsis between;
        /// a name short enough is returned as it is.
        /// </summary>
        public static string TruncateMiddleIfNeeded(this string value, int startLength, int endLength) =>
            value.RequiresTruncatingMiddle(startLength, endLength)
                ? value.Substring(0, startLength) + MiddleEllipsis + value.Substring(value.Length - endLength)
                : value;

        public static bool StartsWithNoCase(this string value, string prefix) =>
            value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        public static bool ContainsIgnoringCase(this string value, string part) =>
            value.Contains(part, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The major number of a version text: "3.0.0" gives 3; text that has none gives 0.
        /// </summary>
        public static int ToVersionMajor(this string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return 0;
            }

            string major = version.Trim().TrimStart('v', 'V').Split('.')[0];
            return int.TryParse(major, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        /// <summary>
        /// True when the name holds no character that Windows forbids in a file name.
        /// </summary>
        public static bool IsValidFileNameSymbols(this string name) => name.IndexOfAny(InvalidFileNameChars) < 0;

        /// <summary>
        /// False for the device names Windows keeps for itself (CON, PRN, AUX, NUL, COM0-9, LPT0-9),
        /// with or without an extension, in any case.
        /// </summary>
        public static bool IsFileNameNotReserved(this string name) => !EvriLix.Shared.Core.Helpers.PathSanitizer.IsDeviceName(name);

        /// <summary>
        /// Each character that Windows forbids in a file name becomes '_'.
        /// </summary>
        public static string ReplaceInvalidFileNameSymbols(this string name) =>
            new string(name.Select(c => InvalidFileNameChars.Contains(c) ? '_' : c).ToArray());

        /// <summary>
        /// The text as UTF-8 bytes in a stream at its start.
        /// </summary>
        public static Stream ToStream(this string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// The upper-case first letters of the text's first count words, as an organization's
        /// badge shows them: "Acme corp" gives "AC", a single word its first letter.
        /// </summary>
        public static string ToInitials(this string text, int count) =>
            string.Concat(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Take(count).Select(word => char.ToUpper(word[0], CultureInfo.CurrentCulture)));
    }
}

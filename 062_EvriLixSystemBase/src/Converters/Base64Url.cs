using System;

namespace EvriLix.SystemBase.Converters
{
    /// <summary>
    /// Base64 with the URL-safe alphabet ('-' and '_') and no '=' padding.
    /// </summary>
    public static class Base64Url
    {
        public static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Takes the text with or without its padding.
        /// </summary>
        public static byte[] Decode(string data)
        {
            string base64 = data.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}

using System;

namespace Melranex.Communication.Ipc.Core.Utils
{
    /// <summary>
    /// Base64 with the URL and filename safe alphabet and no padding (RFC 4648, section 5), as
    /// session tokens and IVs travel in headers.
    /// </summary>
    public static class Base64Url
    {
        public static string Encode(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] Decode(string text)
        {
            if (text == null)
            {
                return null;
            }

            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}

using System.Security.Cryptography;
using System.Text;

namespace EvriLix.Core.Functional.Cryptography
{
    /// <summary>
    /// The security code of a share link: random decimal digits, kept as their UTF-8 bytes so that
    /// they can be zeroed after use.
    /// </summary>
    public static class OneTimePasswordGenerator
    {
        public static byte[] GetOTPBytes(int length)
        {
            var otp = new byte[length];
            for (var i = 0; i < length; i++)
            {
                otp[i] = (byte)('0' + RandomNumberGenerator.GetInt32(10));
            }

            return otp;
        }

        public static string OTPBytesToString(byte[] otp) => Encoding.UTF8.GetString(otp);
    }
}

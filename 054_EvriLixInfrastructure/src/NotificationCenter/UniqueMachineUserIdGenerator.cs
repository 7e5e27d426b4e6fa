using EvriLix.Data.Contracts;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DeviceId;
using DeviceId.Windows;
using DeviceId.Windows.Wmi;

namespace EvriLix.Infrastructure.NotificationCenter
{
    public static class UniqueMachineUserIdGenerator
    {
        private static string Hash(string input)
        {
            using (var sha = new SHA1Managed())
            {
                // Returns the SHA-1 of the UTF-8 input as 40 lowercase hex characters, two for
                // each of the 20 bytes.
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }
    }
}

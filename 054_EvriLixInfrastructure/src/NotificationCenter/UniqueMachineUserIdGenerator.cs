using EvriLix.Data.Contracts;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DeviceId;
using DeviceId.Windows;

namespace EvriLix.Infrastructure.NotificationCenter
{
    public static class UniqueMachineUserIdGenerator
    {
        /// <summary>
        /// The id under which this machine's app connects for the user: one per user and machine.
        /// </summary>
        public static string GetUniqueAppUserId(IUser user)
        {
            var machineId = new DeviceIdBuilder()
                .AddMachineName()
                .OnWindows(windows => windows.AddMotherboardSerialNumber())
                .ToString();
            return Hash($"{machineId}:{user.Id}");
        }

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

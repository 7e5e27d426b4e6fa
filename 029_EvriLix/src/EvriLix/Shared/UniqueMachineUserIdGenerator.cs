using System.Security.Cryptography;
using System.Text;
using DeviceId;

namespace EvriLix.Shared;

internal static class UniqueMachineUserIdGenerator
{
    private static string Hash(string input)
    {
        // Produces an uppercase hex string of 40 characters.
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
    }
}

using System.Security.Cryptography;
using System.Text;
using DeviceId;

namespace EvriLix.Shared;

internal static class UniqueMachineUserIdGenerator
{
    /// <summary>
    /// The id under which this machine's app connects for the user: one per user and machine.
    /// </summary>
    public static string GetUniqueAppUserId(int userId)
    {
        var machineId = new DeviceIdBuilder()
            .AddMachineName()
            .ToString();
        return Hash($"{machineId}:{userId}");
    }

    private static string Hash(string input)
    {
        // Produces an uppercase hex string of 40 characters.
        return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input)));
    }
}

/*
 * Hashes the UTF-8 bytes of a string with SHA-1 and returns the digest as 40 uppercase hex
 * characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using DeviceId;
using DeviceId.Windows;
using DeviceId.Windows.Wmi;

namespace EvriLix.Shared.Helpers.Mqtt;

internal static class UniqueMachineUserIdGenerator
{
    private static string Hash(string input)
    {
        byte[] bytes = SHA1.HashData(Encoding.UTF8.GetBytes(input));
        return Convert.ToHexString(bytes);
    }
}

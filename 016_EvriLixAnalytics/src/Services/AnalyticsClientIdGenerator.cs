using System.Buffers.Binary;
using System.Text;
using DeviceId;
using DeviceId.Windows;
using EvriLix.Analytics.Contracts;

namespace EvriLix.Analytics.Services;

/// <summary>
/// The client id comes from hardware, so it stays the same across reinstalls on one machine.
/// </summary>
internal class AnalyticsClientIdGenerator : IAnalyticsClientIdGenerator
{
    private const int GUID_INIT_ARRAY_LENGTH = 16;

    /// <summary>
    /// Generates a 16-byte Guid based on hashing a MAC address and the motherboard serial.
    /// The Guid will only change if the above components are replaced.
    /// </summary>
    /// <returns>a hashed Guid based on device specific serials</returns>
    public Guid Generate()
    {
        var id = new DeviceIdBuilder()
            .AddMacAddress()
            .OnWindows(windows => windows.AddMotherboardSerialNumber())
            .ToString();

        // Hashing works on the UTF-8 bytes, so the same builder string always gives the same Guid.
        var bytesId = Encoding.UTF8.GetBytes(id);

        // This starts all zero. A string shorter than 16 bytes leaves its tail as zeros, and an
        // empty string gives Guid.Empty.
        var numericId = new byte[GUID_INIT_ARRAY_LENGTH];

        // The following block takes the bytes from the provided string and "folds" them into the first 16 bytes (Guid length = 16 bytes) using XOR.
        // Example: the first byte from the string goes to the first position in the new array, the 17th byte is then XORed into the first position
        // as well and so on until the stream is consumed.
        for (int i = 0; i < bytesId.Length; i += GUID_INIT_ARRAY_LENGTH)
        {
            // The bound on i + j stops the last chunk, which may be short, from reading past the
            // end.
            for (var j = 0; j < GUID_INIT_ARRAY_LENGTH && i + j < bytesId.Length; j++)
            {
                numericId[j] ^= bytesId[i + j];
            }
        }

        // Converting the byte array into an actual Guid is required because the string constructor of the Guid relies on environment-specific functions (including locales)
        return new Guid(BinaryPrimitives.ReadInt32BigEndian(numericId[..sizeof(uint)]), BinaryPrimitives.ReadInt16BigEndian(numericId[sizeof(uint)..(sizeof(uint) + sizeof(ushort))]), BinaryPrimitives.ReadInt16BigEndian(numericId[(sizeof(uint) + sizeof(ushort))..(sizeof(uint) + (2 * sizeof(ushort)))]), numericId[(sizeof(uint) + (2 * sizeof(ushort)))..]);
    }
}

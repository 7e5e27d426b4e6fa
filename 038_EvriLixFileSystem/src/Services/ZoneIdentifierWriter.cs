using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.FileSystem.Services;

/// <summary>
/// Writes the zone identifier for a given file.
/// Zone identifiers get written to an alternative data stream (ADS)
/// attached to the file. Zone identifiers are generally associated
/// with files downloaded from the internet.
/// </summary>
public class ZoneIdentifierWriter(IFileOperationWrapper fileOperationWrapper) : IZoneIdentifierWriter
{
    // To mark the webpage as coming from the Internet zone,
    // set the value of ZoneId to 3. For the Local Intranet zone,
    // set it to 2.

    // To make this happen, we will write the following content to the zone identifier stream.
    // [ZoneTransfer]
    // ZoneId=3

    private readonly byte[] ZONE_ID_CONTENT = "[ZoneTransfer]\r\nZoneId=3"u8.ToArray();

    /// <summary>
    /// Clears the read-only attribute first because writing the stream to a read-only file would
    /// fail; the attribute is not restored afterwards.
    /// </summary>
    public async Task WriteZoneIdentifier(string path, CancellationToken cancellationToken)
    {
        // Clear the read-only attribute if it is set, as we cannot write to a read-only file.
        fileOperationWrapper.ClearReadOnlyAttribute(path);

        // Create the path for the zone identifier stream.
        var zoneIdentifierPath = BuildStreamPath(path, "Zone.Identifier");

        // Write the zone identifier content to the stream.
        await fileOperationWrapper.WriteAllBytesAsync(zoneIdentifierPath, ZONE_ID_CONTENT, cancellationToken);
    }

    /// <summary>
    /// Build the path for a named stream within a file.
    /// </summary>
    /// <param name="filePath">The full path of the file that contains the named stream.</param>
    /// <param name="streamName">The name of the file stream.</param>
    /// <returns>The formatted named stream path if it can be built, string.Empty otherwise.</returns>
    private static string BuildStreamPath(string filePath, string streamName)
    {
        // An empty or null path yields an empty stream path rather than ":Zone.Identifier:$DATA",
        // which would point at no file.
        if (string.IsNullOrEmpty(filePath))
        {
            return string.Empty;
        }

        // Ensure the file path does not end with a directory separator.
        filePath = Path.TrimEndingDirectorySeparator(filePath);

        // Build the full path to the named stream.
        return filePath + ":" + streamName + ":$DATA";
    }
}

/*
 * Marks a file with a Zone.Identifier alternate data stream that holds fixed ZoneTransfer content.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.FileSystem;

public class ZoneIdentifierWriter : IZoneIdentifierWriter
{
    private readonly IFileOperationWrapper _fileOperationWrapper;

    // See: https://learn.microsoft.com/en-us/backup-and-restore/common-and-related-issues-with-backup/zone-identifier-issues-in-ntbackup#cause
    private readonly byte[] ZONE_ID_CONTENT = "[ZoneTransfer]\r\nZoneId=3"u8.ToArray();

    public ZoneIdentifierWriter(IFileOperationWrapper fileOperationWrapper)
    {
        _fileOperationWrapper = fileOperationWrapper;
    }

    /// <summary>
    /// The read-only attribute is cleared first so that writing the stream is not refused.
    /// </summary>
    public async Task WriteZoneIdentifier(string path, CancellationToken cancellationToken)
    {
        _fileOperationWrapper.ClearReadOnlyAttribute(path);
        string filePath = BuildStreamPath(path, "Zone.Identifier");
        await _fileOperationWrapper.WriteAllBytesAsync(filePath, ZONE_ID_CONTENT, cancellationToken);
    }

    /// <summary>
    /// For example, "C:\a\b.txt" becomes "C:\a\b.txt:Zone.Identifier:$DATA". A trailing separator
    /// is trimmed first, and a null or empty path yields an empty string.
    /// </summary>
    private static string BuildStreamPath(string filePath, string streamName)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            return string.Empty;
        }

        filePath = Path.TrimEndingDirectorySeparator(filePath);
        return filePath + ":" + streamName + ":$DATA";
    }
}

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.CloudFilter.Services;

public class ZoneIdentifierWriter : IZoneIdentifierWriter
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    /// <summary>
    /// ZoneId=3 is the Internet zone in the Zone.Identifier format.
    /// </summary>
    private readonly byte[] ZONE_ID_CONTENT = "[ZoneTransfer]\r\nZoneId=3"u8.ToArray();

    public ZoneIdentifierWriter(IFileOperationWrapper fileOperationWrapper)
    {
        _fileOperationWrapper = fileOperationWrapper;
    }

    public async Task WriteZoneIdentifier(string path, CancellationToken cancellationToken)
    {
        var ioPath = BuildStreamPath(path, "Zone.Identifier");

        // Open file Path to prevent SharingViolationException.
        using var fileStream = _fileOperationWrapper.OpenReadShared(path);
        // Write a ZONE ID Stream to a target file Path so Windows treats the file as downloaded from the internet
        await _fileOperationWrapper.WriteAllBytesAsync(ioPath, ZONE_ID_CONTENT, cancellationToken);
    }

    private static string BuildStreamPath(string filePath, string streamName)
    {
        // A null or empty path yields an empty stream path, so no file name is ever combined with
        // the stream suffix.
        if (string.IsNullOrEmpty(filePath))
        {
            return string.Empty;
        }

        filePath = Path.TrimEndingDirectorySeparator(filePath);
        // Example: "C:\data\report.pdf\" becomes "C:\data\report.pdf:Zone.Identifier:$DATA";
        // trimming the trailing separator keeps the stream name joined to the file name.
        return filePath + ":" + streamName + ":$DATA";
    }
}

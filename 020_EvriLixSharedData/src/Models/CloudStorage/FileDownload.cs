/*
 * Immutable pair of a file GUID and a Stream, both required at construction.
 */
using System;
using System.IO;

namespace EvriLix.Shared.Data.Models.CloudStorage;

public class FileDownload
{
    public required Guid FileId { get; init; }
    public required Stream DownloadStream { get; init; }
}

/*
 * Pairs a file's Guid with the stream that carries its content. Both members must be set in the
 * object initializer and cannot be replaced later.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace EvriLix.Shared.Data;

[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class FileDownload
{
    public required Guid FileId { get; init; }

    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Required by the file REST API")]
    public required Stream DownloadStream { get; init; }
}

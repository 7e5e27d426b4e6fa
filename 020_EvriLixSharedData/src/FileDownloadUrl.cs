/*
 * Pairs a stored object's Guid with the URL string for downloading it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class FileDownloadUrl
{
    public required Guid ObjectId { get; init; }
    public required string Url { get; init; }
}

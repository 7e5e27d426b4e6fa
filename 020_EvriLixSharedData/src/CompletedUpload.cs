/*
 * Holds the result of a finished upload, pairing its upload id string with the Guid of the object
 * it produced.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

#pragma warning disable CA1051
[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class CompletedUpload
{
    public required string UploadId { get; init; }
    public required Guid UploadedObjectId { get; init; }
}
#pragma warning restore CA1051

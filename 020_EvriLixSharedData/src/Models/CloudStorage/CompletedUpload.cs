/*
 * Immutable pair of an upload ID and a GUID, both required at construction.
 */
using System;

namespace EvriLix.Shared.Data.Models.CloudStorage;

public class CompletedUpload
{
    public required string UploadId { get; init; }
    public required Guid UploadedObjectId { get; init; }
}

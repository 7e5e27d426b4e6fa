/*
 * Immutable pair of an object GUID and a URL string, both required at construction.
 */
using System;

namespace EvriLix.Shared.Data.Models.CloudStorage;

public class FileDownloadUrl
{
    public required Guid ObjectId { get; init; }
    public required string Url { get; init; }
}

/*
 * Records a file's id, reason and detection time; Diagnostics defaults to an empty string.
 */
namespace EvriLix.Shared.Data;

public sealed record UnsyncableFile(
    FileId FileId,
    UnsyncableReason Reason,
    DateTimeOffset DetectedAt,
    string Diagnostics = "");

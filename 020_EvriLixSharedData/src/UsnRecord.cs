/*
 * Holds a USN change record with its sequence number and reason value, plus typed FileId values
 * for both the file and its parent. This differs from ExportedUsnRecord, which keeps one plain
 * long, and all members here are init-only.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

#pragma warning disable CA1051
[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class UsnRecord
{
    public required long Usn { get; init; }

    public required uint Reason { get; init; }

    public required FileId FileId { get; init; }

    public required FileId ParentFileId { get; init; }
}
#pragma warning restore CA1051

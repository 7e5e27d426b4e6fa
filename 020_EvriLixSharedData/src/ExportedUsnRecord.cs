/*
 * Holds an exported USN change record with its sequence number, reason value and file id as a
 * plain long. All three must be given at creation but can be changed afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

#pragma warning disable CA1051
[SuppressMessage("Design", "CA1034:Nested types should not be visible")]
public class ExportedUsnRecord
{
    public required long Usn { get; set; }

    public required uint Reason { get; set; }

    public required long FileId { get; set; }
}
#pragma warning restore CA1051

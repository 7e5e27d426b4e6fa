/*
 * Immutable record for one merged log line: timestamp, ticks, source, kind and text, plus optional
 * parsed fields; TimestampString prints seven fractional digits using invariant culture.
 */
using System;

namespace EvriLix.Logging;

internal sealed record MergedEntry(
    DateTime Timestamp,
    long Ticks,
    LineSource Source,
    EntryKind Kind,
    string Text,
    long? FileId = null,
    long? ParentFileId = null,
    string? Process = null,
    string? Tag = null,
    string? Level = null,
    string? Message = null)
{
    public string TimestampString => Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fffffff",
        System.Globalization.CultureInfo.InvariantCulture);
}

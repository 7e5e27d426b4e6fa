/*
 * Reads an application log file and turns each timestamped line into a MergedEntry. Any later
 * non-empty lines that don't match the timestamp pattern are folded into that entry's text. The
 * calendar date comes from the file name, because each line carries only a time of day; that date
 * plus the time becomes UTC ticks via the given source time zone. Parse is lazy: it holds one
 * pending entry with its continuation lines and yields it when the next timestamped line arrives
 * or the file ends. Problems are reported by adding to the caller's warnings list rather than by
 * throwing.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvriLix.Logging;

internal static partial class AppLogParser
{
    // Line format: HH:mm:ss.ffff LEVEL logger -> message
    [GeneratedRegex(@"^(?<h>\d{2}):(?<m>\d{2}):(?<s>\d{2})\.(?<f>\d{4})\s+(?<lvl>\S+)\s+(?<logger>\S+)\s+->\s+(?<msg>.*)$")]
    private static partial Regex LineRegex();

    // Filename contains YYYY-MM-DD: evrilix-app-2026-05-29.log
    [GeneratedRegex(@"app-(?<date>\d{4}-\d{2}-\d{2})")]
    private static partial Regex FileDateRegex();

    // [TAG] followed by text (bracket may be glued to the previous char without a space)
    [GeneratedRegex(@"\[(?<tag>[A-Z][A-Z_]+)\]")]
    private static partial Regex TagRegex();

    // FileId(0x493e00069f0e716) inside the message
    [GeneratedRegex(@"0x(?<hex>[0-9A-Fa-f]{1,16})")]
    private static partial Regex FileIdRegex();

    /// <summary>
    /// Stack-trace frames can span multiple lines. Every non-empty, non-matching
    /// (continuation) line is appended to the text of the last matching line.
    /// </summary>
    public static IEnumerable<MergedEntry> Parse(string filePath, List<string> warnings, TimeZoneInfo sourceTz)
    {
        // Since Parse is an iterator, this check and any warnings happen only once enumeration
        // starts; a missing file yields nothing.
        if (!File.Exists(filePath))
        {
            warnings.Add($"App log not found: {filePath}");
            yield break;
        }

        var fileDate = ExtractDate(Path.GetFileName(filePath));

        if (fileDate is null)
        {
            warnings.Add($"Could not parse date from app log filename: {Path.GetFileName(filePath)}. Using today.");
            fileDate = DateTime.Today;
        }

        MergedEntry? pending = null;
        var continuation = new List<string>();

        // ReadWrite sharing lets the file be read while another process still has it open for
        // writing.
        using var stream = new StreamReader(filePath, new FileStreamOptions
                                                       { Share = FileShare.ReadWrite, Access = FileAccess.Read });

        string? rawLine;

        while ((rawLine = stream.ReadLine()) is not null)
        {
            var m = LineRegex().Match(rawLine);

            if (!m.Success)
            {
                // Empty lines are dropped anywhere, and unmatched lines before the first
                // timestamped line are dropped because nothing is pending.
                if (pending is not null && rawLine.Length > 0)
                {
                    continuation.Add(rawLine);
                }

                continue;
            }

            if (pending is not null)
            {
                // An entry is complete only once the next timestamped line appears; the list is
                // cleared afterwards so continuations don't carry over.
                yield return FlushPending(pending, continuation);
                continuation.Clear();
            }

            pending = BuildEntry(fileDate.Value, m, rawLine, sourceTz);
        }

        // Flushes the last entry, which no later timestamped line would trigger.
        if (pending is not null)
        {
            yield return FlushPending(pending, continuation);
        }
    }

    private static DateTime? ExtractDate(string fileName)
    {
        var match = FileDateRegex().Match(fileName);

        if (!match.Success)
        {
            return null;
        }

        return DateTime.TryParse(match.Groups["date"].Value, out var d)
            ? d
            : null;
    }

    private static MergedEntry BuildEntry(DateTime fileDate, Match match, string rawLine, TimeZoneInfo sourceTz)
    {
        var h = int.Parse(match.Groups["h"].Value);
        var min = int.Parse(match.Groups["m"].Value);
        var s = int.Parse(match.Groups["s"].Value);
        var frac = int.Parse(match.Groups["f"].Value);

        // The four fraction digits are ten-thousandths of a second, each 1000 ticks: ".0250" gives
        // 250,000 ticks, i.e. 25 ms.
        var localTime = new DateTime(fileDate.Year, fileDate.Month, fileDate.Day, h, min, s)
                       .AddTicks(frac * 1000L);

        // The offset is taken for this wall-clock time in sourceTz, so with +02:00 a 10:00 entry
        // becomes 08:00 UTC.
        var utcTicks = new DateTimeOffset(localTime, sourceTz.GetUtcOffset(localTime)).UtcTicks;

        var level = match.Groups["lvl"].Value;
        var message = match.Groups["msg"].Value;

        // Only the first bracketed tag counts, and it needs at least two uppercase or underscore
        // characters.
        var tagMatch = TagRegex().Match(message);
        var tag      = tagMatch.Success ? tagMatch.Groups["tag"].Value : null;

        long? fileId     = null;
        var fileIdMatch = FileIdRegex().Match(message);

        // Only the first "0x" run is used; if it fails to parse, fileId stays null.
        if (fileIdMatch.Success && long.TryParse(fileIdMatch.Groups["hex"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var fid))
        {
            fileId = fid;
        }

        // From the level on: strip timestamp noise
        var normalizedText = rawLine[match.Groups["lvl"].Index..];

        // Text holds the line from the level onward, so "12:00:01.0003 INFO x -> hi" becomes "INFO
        // x -> hi".
        return new MergedEntry(
            localTime,
            utcTicks,
            LineSource.AppLog,
            EntryKind.AppLog,
            normalizedText,
            fileId,
            null,
            null,
            tag,
            level,
            message
        );
    }

    private static MergedEntry FlushPending(MergedEntry pending, List<string> continuation)
    {
        if (continuation.Count == 0)
        {
            return pending;
        }

        // Continuation lines follow the first line's text, each separated by "\n"; the with
        // expression copies the record, changing only Text.
        var text = pending.Text + "\n" + string.Join("\n", continuation);

        return pending with
               { Text = text };
    }
}

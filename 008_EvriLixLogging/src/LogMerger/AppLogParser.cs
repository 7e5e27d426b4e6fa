/*
 * Turns one app log file into MergedEntry records lazily. Each line matching the header pattern
 * starts an entry, and the non-matching lines after it are gathered onto that entry. The calendar
 * date comes from the file name and the time of day from each header; the two are combined into a
 * local time and a UTC tick count using the given source time zone. Because Parse is an iterator,
 * warnings reach the caller's list only once enumeration begins.
 */
using System.Text.RegularExpressions;

namespace EvriLix.Logging.LogMerger;

internal static partial class AppLogParser
{
    /// <summary>
    /// Header shape is two-digit hour, minute and second, a four-digit fraction, then level, logger
    /// name, a literal "-&gt;" and the message, e.g. "09:15:02.0425 INFO Net.Client -&gt;
    /// connected".
    /// </summary>
    [GeneratedRegex(@"^(?<h>\d{2}):(?<m>\d{2}):(?<s>\d{2})\.(?<f>\d{4})\s+(?<lvl>\S+)\s+(?<logger>\S+)\s+->\s+(?<msg>.*)$")]
    private static partial Regex LineRegex();

    [GeneratedRegex(@"app-(?<date>\d{4}-\d{2}-\d{2})")]
    private static partial Regex FileDateRegex();

    /// <summary>
    /// Matches a bracketed uppercase letter followed by one or more uppercase letters or
    /// underscores, so "[IO]" matches but "[A]" and "[Io]" do not.
    /// </summary>
    [GeneratedRegex(@"\[(?<tag>[A-Z][A-Z_]+)\]")]
    private static partial Regex TagRegex();

    [GeneratedRegex(@"0x(?<hex>[0-9A-Fa-f]{1,16})")]
    private static partial Regex FileIdRegex();

    public static IEnumerable<MergedEntry> Parse(
        string filePath,
        List<string> warnings,
        TimeZoneInfo sourceTz)
    {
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
        using var reader = new StreamReader(filePath,
            new FileStreamOptions
            {
                Share = FileShare.ReadWrite,
                Access = FileAccess.Read,
            });

        while (reader.ReadLine() is { } line)
        {
            var match = LineRegex().Match(line);

            if (match.Success)
            {
                // A new header emits the previous entry with its gathered lines. Lines before the
                // first header, and empty lines, are dropped.
                if (pending is not null)
                {
                    yield return FlushPending(pending, continuation);
                    continuation.Clear();
                }

                pending = BuildEntry(fileDate.Value, match, line, sourceTz);
            }
            else if (pending is not null && line.Length > 0)
            {
                continuation.Add(line);
            }
        }

        // The last entry has no later header to emit it, so it is flushed after the loop.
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

        // The date text is parsed with DateTime.TryParse; a failure returns null, and Parse then
        // falls back to today with a warning.
        return DateTime.TryParse(match.Groups["date"].Value, out var date) ? date : null;
    }

    private static MergedEntry BuildEntry(DateTime fileDate, Match match, string rawLine, TimeZoneInfo sourceTz)
    {
        var hour = int.Parse(match.Groups["h"].Value);
        var minute = int.Parse(match.Groups["m"].Value);
        var second = int.Parse(match.Groups["s"].Value);
        var fraction = int.Parse(match.Groups["f"].Value);

        // The four fraction digits are ten-thousandths of a second, which is 1,000 ticks each:
        // ".0425" gives 425,000 ticks, or 42.5 ms.
        var local = new DateTime(fileDate.Year, fileDate.Month, fileDate.Day, hour, minute, second)
            .AddTicks(fraction * 1_000L);
        // The offset is looked up in sourceTz for this wall-clock time, so each entry gets the
        // offset in force on its own date.
        var utc = new DateTimeOffset(local, sourceTz.GetUtcOffset(local)).UtcTicks;

        var levelText = match.Groups["lvl"].Value;
        var message = match.Groups["msg"].Value;

        var tagMatch = TagRegex().Match(message);
        var tag = tagMatch is { Success: true } ? tagMatch.Groups["tag"].Value : null;

        long? correlationId = null;
        var fileIdMatch = FileIdRegex().Match(message);
        // Up to 16 hex digits are taken; values above long.MaxValue fail TryParse and leave the
        // id null.
        if (fileIdMatch is { Success: true }
            && long.TryParse(fileIdMatch.Groups["hex"].Value,
                   System.Globalization.NumberStyles.HexNumber,
                   System.Globalization.CultureInfo.InvariantCulture,
                   out var id))
        {
            correlationId = id;
        }

        // Text keeps the raw line from the level onward and drops the timestamp, so the example
        // header yields "INFO Net.Client -> connected".
        return new MergedEntry(
            local,
            utc,
            LineSource.AppLog,
            EntryKind.AppLog,
            rawLine[match.Groups["lvl"].Index..],
            correlationId,
            Level: levelText,
            Tag: tag,
            Message: message);
    }

    private static MergedEntry FlushPending(MergedEntry pending, List<string> continuation)
    {
        if (continuation.Count == 0)
        {
            return pending;
        }

        // Continuation lines are joined with "\n" after the header line's text, with a record copy
        // made via with.
        var text = pending.Text + "\n" + string.Join("\n", continuation);
        return pending with { Text = text };
    }
}

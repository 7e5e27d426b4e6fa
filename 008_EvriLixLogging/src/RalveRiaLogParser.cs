using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace EvriLix.Logging;

/// <summary>
/// Parses RalveRia's log files. Each line:
/// <c>2026-05-04 11:13:07.9772 info Hydration V2 RalveRia ... NewGen : true</c>.
/// Returns one MergedEntry per log line; lines that do not start with a
/// timestamp are appended to the preceding entry's text.
/// </summary>
internal static partial class RalveRiaLogParser
{
    // Date, time with four fractional digits, a level token, then everything
    // after the level token is the message.
    [GeneratedRegex(@"^(?<date>\d{4}-\d{2}-\d{2})\s+(?<h>\d{2}):(?<m>\d{2}):(?<s>\d{2})\.(?<f>\d{4})\s+(?<lvl>\S+)\s+(?<msg>.*)$")]
    private static partial Regex LineRegex();

    /// <summary>
    /// Missing files yield no entries and add one warning. Lines before the first timestamped line
    /// are dropped, and blank continuation lines are skipped.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<MergedEntry> Parse(string filePath, List<string> warnings, System.TimeZoneInfo sourceTz)
    {
        if (!File.Exists(filePath))
        {
            warnings.Add($"RalveRia log not found: {filePath}");
            yield break;
        }

        MergedEntry? pending = null;
        var continuation = new List<string>();
        using var reader = new StreamReader(filePath);
        string? rawLine;
        while ((rawLine = reader.ReadLine()) != null)
        {
            var m = LineRegex().Match(rawLine);
            if (!m.Success)
            {
                if (pending != null && rawLine.Length > 0)
                    continuation.Add(rawLine);
                continue;
            }

            if (pending != null)
            {
                // An entry is only emitted once the next timestamped line or end of file proves it
                // has no more continuation lines.
                yield return FlushPending(pending, continuation);
                continuation.Clear();
            }

            pending = BuildEntry(m, rawLine, sourceTz);
        }

        if (pending != null)
            yield return FlushPending(pending, continuation);
    }

    private static MergedEntry BuildEntry(Match match, string rawLine, System.TimeZoneInfo sourceTz)
    {
        var datePart = DateTime.Parse(match.Groups["date"].Value);
        var h = int.Parse(match.Groups["h"].Value);
        var mi = int.Parse(match.Groups["m"].Value);
        var s = int.Parse(match.Groups["s"].Value);
        var f = int.Parse(match.Groups["f"].Value);
        // The log has four fractional digits, so each unit is 1000 ticks: ".9772" becomes
        // 9,772,000 ticks, or 0.9772 s.
        var localTime = new DateTime(datePart.Year, datePart.Month, datePart.Day, h, mi, s)
            .AddTicks(f * 1000L);
        // The offset comes from the source zone at that local time. During a daylight-saving
        // overlap, GetUtcOffset picks one of the two possible offsets.
        var utc = new DateTimeOffset(localTime, sourceTz.GetUtcOffset(localTime));
        var ticks = utc.UtcTicks;

        var lvl = match.Groups["lvl"].Value;
        var msg = match.Groups["msg"].Value;

        // Text keeps the line from the level token on; Message is just
        // everything after the level token.
        var text = rawLine.Substring(match.Groups["lvl"].Index);

        // Timestamp keeps the source-local time, while Ticks holds UTC ticks for ordering across
        // sources.
        return new MergedEntry(localTime, ticks, LineSource.RalveRiaLog, EntryKind.RalveRiaLog,
            Text: text, Level: lvl, Message: msg);
    }

    private static MergedEntry FlushPending(MergedEntry pending, List<string> continuation)
    {
        // Continuation lines join with "\n", so Text can span several lines while Message keeps
        // only the first line's text.
        if (continuation.Count == 0) return pending;
        var joined = pending.Text + "\n" + string.Join("\n", continuation);
        return pending with { Text = joined };
    }
}

/*
 * Merges entries from an activity database, application log files and RalveRia log files into one
 * text file ordered by timestamp. Merge first settles one time zone and hands it to every loader.
 * It then joins their entries, runs each through PassesFilters, sorts by Ticks and passes the
 * result to one of four writers chosen by the view mode, with chronological output as the fallback
 * for any other value. Loader, regex and file-open failures become strings on a shared warnings
 * list instead of stopping the merge, and that list is returned in MergeResult with the written
 * line count and the per-source totals. All writers share WriteHeader and FormatLine, so the
 * header and entry layout match across views.
 */
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using EvriLix.Logging.Database;
using EvriLix.Shared.Contracts;

namespace EvriLix.Logging.LogMerger;

public sealed class LogMerger : ILogMerger
{
    /// <summary>
    /// Framing text placed on both sides of each DAY, GAP and per-file heading so marker lines
    /// stand apart from entry lines.
    /// </summary>
    private const string MarkerPrefix = "===================";
    private readonly ILogger<LogMerger> _logger;

    public LogMerger(ILogger<LogMerger> logger)
    {
        _logger = logger;
    }

    public MergeResult Merge(LogMergerOptions options)
    {
        // This one list is passed to every stage, and each stage appends to it rather than
        // throwing, so a partial merge still produces output.
        List<string> warnings = new();

        // 1) Resolve display time zone
        (TimeZoneInfo sourceTz, string tzInfo) = ResolveSourceTimeZone(options, warnings);

        // 2) Load all sources
        (ActivityMetadata activityMeta, List<MergedEntry> activityEntries) =
            LoadActivity(options, warnings, sourceTz);

        // The log loaders get the same zone object as the activity reader, so timestamps from all
        // three sources are interpreted against one zone before they are compared.
        List<MergedEntry> appLogEntries = LoadAppLogs(options, warnings, sourceTz);
        List<MergedEntry> ralveRiaLogEntries = LoadRalveRiaLogs(options, warnings, sourceTz);

        // Totals are taken before filtering, so MergeResult reports what was loaded, not what
        // survived the filters.
        int totalActivity = activityEntries.Count;
        int totalAppLog = appLogEntries.Count;
        int totalRalveRia = ralveRiaLogEntries.Count;

        // 3) Combine
        List<MergedEntry> all = new(totalActivity + totalAppLog + totalRalveRia);
        all.AddRange(activityEntries);
        all.AddRange(appLogEntries);
        all.AddRange(ralveRiaLogEntries);

        // 4) Filter
        Regex? grep = null;
        Regex? exclude = null;
        // If the grep pattern is invalid, its constructor throws before the exclude pattern is
        // built, so both filters stay null and only one warning is recorded. The 5-second timeout
        // matters later: PassesFilters drops an entry whose match times out.
        try
        {
            if (!string.IsNullOrEmpty(options.GrepRegex))
                grep = new Regex(options.GrepRegex, RegexOptions.None, TimeSpan.FromSeconds(5));
            if (!string.IsNullOrEmpty(options.ExcludeRegex))
                exclude = new Regex(options.ExcludeRegex, RegexOptions.None, TimeSpan.FromSeconds(5));
        }
        catch (ArgumentException ex)
        {
            warnings.Add("Invalid regex — filter skipped: " + ex.Message);
        }

        // Filtering runs before sorting. The following OrderBy is stable, so entries with equal
        // Ticks keep their join order: activity, then app log, then RalveRia.
        List<MergedEntry> beforeFilter = all.Where(e => PassesFilters(e, options, grep, exclude)).ToList();

        // 5) Sort ascending
        List<MergedEntry> sorted = beforeFilter.OrderBy(e => e.Ticks).ToList();

        // 6) Write
        string outputPath = ResolveOutputPath(options);
        // GetDirectoryName gives an empty string for a bare file name, and then nothing is created
        // and the file lands in the current directory. CreateDirectory does nothing when the
        // folder already exists.
        string? outputDir = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrEmpty(outputDir))
            Directory.CreateDirectory(outputDir);

        (int finalWritten, int gaps, int appStarts) = options.ViewMode switch
        {
            LogMergerViewMode.ByFile => WriteByFile(sorted, activityMeta, options, outputPath, tzInfo, warnings),
            LogMergerViewMode.Sessions => WriteSessions(sorted, activityMeta, options, outputPath, tzInfo),
            LogMergerViewMode.Summary => WriteSummary(all, sorted, activityMeta, options, outputPath, tzInfo),
            _ => WriteChronological(sorted, activityMeta, options, outputPath, tzInfo),
        };

        // 7) Open
        if (options.OpenAfterMerge)
        {
            try
            {
                // UseShellExecute lets the operating system open the file with its associated
                // program. Any failure, such as having no association, only adds a warning.
                Process.Start(new ProcessStartInfo(outputPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                warnings.Add("Could not open output file: " + ex.Message);
            }
        }

        // TotalLines is the writer's own count. It excludes header lines, and in Sessions mode it
        // is just the number of session entries.
        return new MergeResult(
            OutputPath: outputPath,
            TotalLines: finalWritten,
            ActivityEvents: totalActivity,
            AppLogLines: totalAppLog,
            RalveRiaLogLines: totalRalveRia,
            GapMarkers: gaps,
            AppStartMarkers: appStarts,
            Warnings: warnings);
    }

    // ===================================================================
    // Source loading
    // ===================================================================

    private (ActivityMetadata, List<MergedEntry>) LoadActivity(
        LogMergerOptions options,
        List<string> warnings,
        TimeZoneInfo displayTz)
    {
        // A blank path means no activity source was requested, so nothing is warned. A missing
        // file warns, and a read failure both logs and warns. Every one of these cases returns
        // empty lookups, so the writers get empty dictionaries instead of null.
        if (string.IsNullOrWhiteSpace(options.ActivityDbPath))
            return (new ActivityMetadata(
                new Dictionary<long, string>(),
                new Dictionary<Guid, string>(),
                new Dictionary<int, string>()), new List<MergedEntry>());

        if (!File.Exists(options.ActivityDbPath))
        {
            warnings.Add("Activity DB not found: " + options.ActivityDbPath);
            return (new ActivityMetadata(
                new Dictionary<long, string>(),
                new Dictionary<Guid, string>(),
                new Dictionary<int, string>()), new List<MergedEntry>());
        }

        try
        {
            // Along with the entries, this returns the lookups the writers use to turn FileIds and
            // NodeIds into names.
            return ActivityExporter.ReadAll(options.ActivityDbPath, displayTz);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed reading activity DB");
            warnings.Add("Failed reading activity DB: " + ex.Message);
            return (new ActivityMetadata(
                new Dictionary<long, string>(),
                new Dictionary<Guid, string>(),
                new Dictionary<int, string>()), new List<MergedEntry>());
        }
    }

    private List<MergedEntry> LoadAppLogs(
        LogMergerOptions options,
        List<string> warnings,
        TimeZoneInfo displayTz)
    {
        List<MergedEntry> entries = new();
        // Each path is parsed on its own, so one unreadable file adds a warning and the remaining
        // files still load. The final order comes from the later sort, not from the order of the
        // paths.
        foreach (string path in options.AppLogPaths)
        {
            try
            {
                entries.AddRange(AppLogParser.Parse(path, warnings, displayTz));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed parsing app log `{Path}`", path);
                warnings.Add("Failed parsing app log " + path + ": " + ex.Message);
            }
        }
        return entries;
    }

    private List<MergedEntry> LoadRalveRiaLogs(
        LogMergerOptions options,
        List<string> warnings,
        TimeZoneInfo displayTz)
    {
        List<MergedEntry> entries = new();
        // Works the same way as LoadAppLogs, only with the RalveRia parser and its own warning
        // text.
        foreach (string path in options.RalveRiaLogPaths)
        {
            try
            {
                entries.AddRange(RalveRiaLogParser.Parse(path, warnings, displayTz));
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed parsing ralveria log `{Path}`", path);
                warnings.Add("Failed parsing ralveria log " + path + ": " + ex.Message);
            }
        }
        return entries;
    }

    /// <summary>
    /// Returns the zone plus a label that ends up in the header. An explicit option wins. If it
    /// cannot be resolved, the local zone is used with a warning and the app logs are not scanned.
    /// Otherwise the app logs are scanned in listed order, and the first detected line that
    /// resolves wins. Without one, the local zone is used.
    /// </summary>
    private static (TimeZoneInfo, string) ResolveSourceTimeZone(
        LogMergerOptions options,
        List<string> warnings)
    {
        if (!string.IsNullOrWhiteSpace(options.SourceTimeZone))
        {
            TimeZoneInfo? explicitTz = ResolveTimeZone(options.SourceTimeZone);
            if (explicitTz is not null)
                return (explicitTz, explicitTz.Id + " (explicit)");

            warnings.Add($"Could not resolve source time zone '{options.SourceTimeZone}'; using {TimeZoneInfo.Local.Id}.");
            return (TimeZoneInfo.Local, TimeZoneInfo.Local.Id + " (merging machine — explicit value unresolved)");
        }

        foreach (string path in options.AppLogPaths)
        {
            (string id, string offset)? match = ScanForTimeZoneLine(path);
            if (match is null) continue;

            TimeZoneInfo? resolved = ResolveTimeZone(match.Value.id)
                                  ?? ResolveTimeZone(match.Value.offset);
            if (resolved is not null)
                return (resolved, resolved.Id + " (detected from " + Path.GetFileName(path) + ")");
        }

        return (TimeZoneInfo.Local, TimeZoneInfo.Local.Id + " (merging machine — none detected)");
    }

    /// <summary>
    /// A line containing "Local time zone: 'Zone A' (UTC+02:00)" yields id "Zone A" and off
    /// "+02:00". The offset must be a sign followed by two-digit hours and minutes.
    /// </summary>
    private static readonly Regex TimeZoneLineRegex = new(
        @"Local time zone: '(?<id>[^']+)' \(UTC(?<off>[+-]\d{2}:\d{2})\)",
        RegexOptions.Compiled);

    /// <summary>
    /// Stops reading at the first match. FileShare.ReadWrite allows opening a log that another
    /// process still has open for writing. A missing file, an IO error or an access error all give
    /// null, so the caller just moves on.
    /// </summary>
    private static (string ZoneId, string Offset)? ScanForTimeZoneLine(string path)
    {
        if (!File.Exists(path)) return null;
        try
        {
            using StreamReader sr = new(path, new FileStreamOptions
            {
                Mode = FileMode.Open,
                Access = FileAccess.Read,
                Share = FileShare.ReadWrite,
            });
            string? line;
            while ((line = sr.ReadLine()) is not null)
            {
                Match m = TimeZoneLineRegex.Match(line);
                if (!m.Success) continue;
                string id = m.Groups["id"].Value;
                string off = m.Groups["off"].Value;
                return (id, off);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return null;
    }

    /// <summary>
    /// First tries the string as a system zone id. If that fails, it tries it as a signed offset
    /// and builds a fixed-offset zone with no adjustment rules, named for example "UTC+05:30".
    /// Returns null when neither works.
    /// </summary>
    private static TimeZoneInfo? ResolveTimeZone(string idOrOffset)
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(idOrOffset);
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            // fall through
        }
        if (TryParseOffset(idOrOffset, out TimeSpan offset))
            return TimeZoneInfo.CreateCustomTimeZone("UTC" + idOrOffset, offset, "UTC" + idOrOffset, "UTC" + idOrOffset);
        return null;
    }

    /// <summary>
    /// Needs a leading sign followed by exactly hh:mm. For example, "+05:30" gives 5h30m and
    /// "-03:00" gives -3h. "05:30" fails for lack of a sign, and "+15:00" parses but fails the
    /// limit check.
    /// </summary>
    private static bool TryParseOffset(string text, out TimeSpan offset)
    {
        offset = TimeSpan.Zero;
        string trimmed = text.Trim();
        if (trimmed.Length == 0 || (trimmed[0] != '+' && trimmed[0] != '-'))
            return false;
        bool isNegative = trimmed[0] == '-';
        if (!TimeSpan.TryParseExact(trimmed[1..], @"hh\:mm",
                System.Globalization.CultureInfo.InvariantCulture, out TimeSpan span))
            return false;
        // Offsets beyond 14 hours in either direction are rejected. The check runs on the unsigned
        // span, so it covers both signs.
        if (span > TimeSpan.FromHours(14)) return false;
        offset = isNegative ? -span : span;
        return true;
    }

    // ===================================================================
    // Filtering
    // ===================================================================

    private static bool PassesFilters(
        MergedEntry e,
        LogMergerOptions o,
        Regex? grep,
        Regex? exclude)
    {
        // Every check must pass. The cheap field checks run first, and the regex checks run last.
        if (!MatchesCategory(e, o.Categories)) return false;
        if (!MatchesLevel(e, o.MinLevel)) return false;
        if (!MatchesFile(e, o.FileFilter)) return false;
        if (!MatchesProcess(e, o.ProcessFilter)) return false;
        if (!MatchesTags(e, o.Tags)) return false;
        if (!MatchesTimeRange(e, o.FromTime, o.ToTime)) return false;
        try
        {
            // A match that hits the 5-second timeout drops only this entry; the merge continues.
            if (grep is not null && !grep.IsMatch(e.Text)) return false;
            if (exclude is not null && exclude.IsMatch(e.Text)) return false;
        }
        catch (RegexMatchTimeoutException) { return false; }
        return true;
    }

    private static bool MatchesCategory(MergedEntry e, LogMergerCategories categories)
    {
        // Each known kind is tested against its own flag. A kind not listed here always passes,
        // whatever flags are set.
        return e.Kind switch
        {
            EntryKind.Callback => categories.HasFlag(LogMergerCategories.Callback),
            EntryKind.Journal => categories.HasFlag(LogMergerCategories.Journal),
            EntryKind.RalveRia => categories.HasFlag(LogMergerCategories.RalveRia),
            EntryKind.OwnOp => categories.HasFlag(LogMergerCategories.OwnOp),
            EntryKind.Session => categories.HasFlag(LogMergerCategories.Session),
            EntryKind.AppLog => categories.HasFlag(LogMergerCategories.AppLog),
            EntryKind.RalveRiaLog => categories.HasFlag(LogMergerCategories.RalveRiaLog),
            _ => true,
        };
    }

    private static bool MatchesLevel(MergedEntry e, LogMergerLevel minLevel)
    {
        // Entries without a level always pass, whatever the minimum is. Leveled entries are
        // compared after ParseLevel maps their text onto the enum.
        if (e.Level is null) return true;
        LogMergerLevel parsed = ParseLevel(e.Level);
        return parsed >= minLevel;
    }

    /// <summary>
    /// Case-insensitive. For example, "warn" gives Warn, "FATAL" is folded into Error, and any
    /// unrecognised text is treated as Trace.
    /// </summary>
    private static LogMergerLevel ParseLevel(string level) => level.ToUpperInvariant() switch
    {
        "TRACE" => LogMergerLevel.Trace,
        "DEBUG" => LogMergerLevel.Debug,
        "INFO" => LogMergerLevel.Info,
        "WARN" => LogMergerLevel.Warn,
        "ERROR" => LogMergerLevel.Error,
        "FATAL" => LogMergerLevel.Error,
        _ => LogMergerLevel.Trace,
    };

    private static bool MatchesFile(MergedEntry e, string? filter)
    {
        if (string.IsNullOrWhiteSpace(filter)) return true;
        // A numeric filter is parsed as decimal, even though the output prints FileIds in hex. It
        // matches an entry whose FileId or ParentFileId equals the number. If neither does, or the
        // filter is not a number, the filter is matched as a case-insensitive substring of the
        // text. So "42" matches FileId 42 and also any text containing "42".
        if (long.TryParse(filter, out long val))
        {
            if (e.FileId == val || e.ParentFileId == val) return true;
        }
        return e.Text.Contains(filter, StringComparison.OrdinalIgnoreCase);
    }

    private static bool MatchesProcess(MergedEntry e, string? filter)
    {
        if (string.IsNullOrWhiteSpace(filter)) return true;
        // Passes when the filter is a case-insensitive substring of the process name or, failing
        // that, of the entry text.
        if (e.Process is not null && e.Process.Contains(filter, StringComparison.OrdinalIgnoreCase)) return true;
        return e.Text.Contains(filter, StringComparison.OrdinalIgnoreCase);
    }

    private static bool MatchesTags(MergedEntry e, IReadOnlyList<string> tags)
    {
        if (tags.Count == 0) return true;
        // Any single tag is enough. A tag matches as a substring of Tag or as a bracketed word in
        // the text, so "db" matches Tag "dbpool" and text containing "[DB]".
        foreach (string tag in tags)
        {
            if (e.Tag is not null && e.Tag.Contains(tag, StringComparison.OrdinalIgnoreCase)) return true;
            if (e.Text.Contains("[" + tag + "]", StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    private static bool MatchesTimeRange(MergedEntry e, TimeSpan? from, TimeSpan? to)
    {
        if (!from.HasValue && !to.HasValue) return true;
        // Only the time of day is compared; the date is ignored, and both bounds are inclusive. A
        // range that crosses midnight, such as 22:00 to 02:00, therefore lets no entry through.
        TimeSpan t = e.Timestamp.TimeOfDay;
        if (from.HasValue && t < from.Value) return false;
        if (to.HasValue && t > to.Value) return false;
        return true;
    }

    // ===================================================================
    // Output modes
    // ===================================================================

    private (int writtenCount, int gapsCount, int appStartsCount) WriteChronological(
        List<MergedEntry> entries,
        ActivityMetadata meta,
        LogMergerOptions options,
        string outputPath,
        string tzInfo)
    {
        using StreamWriter w = new(outputPath, append: false, Encoding.UTF8);

        // Header lines are not added to written. Only body lines, including blank separators, are
        // counted.
        WriteHeader(w, options, meta, tzInfo);

        int written = 0;
        int gaps = 0;
        int appStarts = 0;
        // These values carry over between loop passes: the previous entry's ticks drive the gap
        // check, the previous date drives the day heading, and the last marker's ticks drive
        // app-start folding.
        long? prevTicks = null;
        DateTime? prevDate = null;
        long? lastAppStartTicks = null;
        long gapTicks = options.GapThreshold.Ticks;

        foreach (MergedEntry e in entries)
        {
            DateTime day = e.Timestamp.Date;
            // The first day heading adds a marker and a blank line (2 lines). Later headings also
            // add a leading blank line (3 lines).
            if (prevDate is null || prevDate != day)
            {
                if (prevDate is not null) w.WriteLine();
                w.WriteLine($"{MarkerPrefix} DAY {day:yyyy-MM-dd ddd} {MarkerPrefix}");
                w.WriteLine();
                written += prevDate is null ? 2 : 3;
                prevDate = day;
            }

            // The gap is measured from the previous entry written. With a 5-minute threshold,
            // entries at 10:00:00 and 10:07:30 produce "GAP 7m 30s". A gap that crosses midnight
            // prints the DAY heading before the GAP marker.
            if (prevTicks is not null && e.Ticks - prevTicks.Value > gapTicks)
            {
                TimeSpan gap = TimeSpan.FromTicks(e.Ticks - prevTicks.Value);
                w.WriteLine();
                w.WriteLine($"{MarkerPrefix} GAP {FormatGap(gap)} {MarkerPrefix}");
                w.WriteLine();
                written += 3;
                gaps++;
            }

            // Only AppLog entries whose message contains the exact-case text "Application
            // starting" are considered.
            if (options.DetectAppStarts
                && e.Kind == EntryKind.AppLog
                && e.Message is not null
                && e.Message.Contains("Application starting", StringComparison.Ordinal))
            {
                // Later matches within 30,000 ticks of the last emitted marker are folded into it.
                // The distance is measured from that marker, not from the previous entry.
                if (lastAppStartTicks is null || e.Ticks - lastAppStartTicks.Value > 30_000)
                {
                    w.WriteLine();
                    w.WriteLine("=================== APP START ===================");
                    w.WriteLine();
                    written += 3;
                    appStarts++;
                    lastAppStartTicks = e.Ticks;
                }
            }

            w.WriteLine(FormatLine(e, options.ShowSourceTags));
            written++;
            // Set after every written entry, including one preceded by markers, so the next gap is
            // measured entry to entry.
            prevTicks = e.Ticks;
        }

        return (written, gaps, appStarts);
    }

    private (int, int, int) WriteByFile(
        List<MergedEntry> entries,
        ActivityMetadata meta,
        LogMergerOptions options,
        string outputPath,
        string tzInfo,
        List<string> warnings)
    {
        using StreamWriter w = new(outputPath, append: false, Encoding.UTF8);
        WriteHeader(w, options, meta, tzInfo);

        // A null FileId is grouped under 0, together with any real 0. Groups are ordered by their
        // earliest entry, and entries inside each group are ordered by time.
        var byFile = entries
            .GroupBy(e => e.FileId ?? 0)
            .Select(g => new { FileId = g.Key, FirstTicks = g.Min(x => x.Ticks), Items = g.OrderBy(x => x.Ticks).ToList() })
            .OrderBy(g => g.FirstTicks)
            .ToList();

        int written = 0;
        foreach (var file in byFile)
        {
            // A known name comes from the activity metadata. Otherwise the id is shown in hex,
            // matching the header's Known FileIds list.
            string name = file.FileId == 0
                ? "(no file id)"
                : (meta.KnownIds.TryGetValue(file.FileId, out string? known) ? known : $"FileId={file.FileId:X}");

            w.WriteLine();
            w.WriteLine($"{MarkerPrefix} {name} ({file.Items.Count} events) {MarkerPrefix}");
            // Each group adds a blank line and a heading: 2 lines.
            written += 2;
            foreach (MergedEntry e in file.Items)
            {
                w.WriteLine(FormatLine(e, options.ShowSourceTags));
                written++;
            }
        }

        // The header is still written when nothing matched. The warning is the only sign that the
        // body is empty.
        if (byFile.Count == 0) warnings.Add("By-file view: no entries matched filters.");
        return (written, 0, 0);
    }

    private (int, int, int) WriteSessions(
        List<MergedEntry> entries,
        ActivityMetadata meta,
        LogMergerOptions options,
        string outputPath,
        string tzInfo)
    {
        using StreamWriter w = new(outputPath, append: false, Encoding.UTF8);
        WriteHeader(w, options, meta, tzInfo);

        // Only Session entries are kept, and every other filtered entry is dropped. The returned
        // count equals the lines written, since no separators are added.
        var sessions = entries.Where(e => e.Kind == EntryKind.Session).ToList();
        foreach (MergedEntry e in sessions)
            w.WriteLine(FormatLine(e, options.ShowSourceTags));

        return (sessions.Count, 0, 0);
    }

    private (int, int, int) WriteSummary(
        List<MergedEntry> all,
        List<MergedEntry> filtered,
        ActivityMetadata meta,
        LogMergerOptions options,
        string outputPath,
        string tzInfo)
    {
        using StreamWriter w = new(outputPath, append: false, Encoding.UTF8);

        // Receives both lists: all supplies the unfiltered count, and every other figure uses
        // filtered.
        WriteHeader(w, options, meta, tzInfo);

        int written = 0;
        w.WriteLine("# Summary");
        written++;
        w.WriteLine($"Total entries (unfiltered): {all.Count}");
        written++;
        w.WriteLine($"Total entries (after filters): {filtered.Count}");
        written++;

        if (filtered.Count > 0)
        {
            // Because filtered is already sorted ascending, its first and last entries give the
            // earliest and latest timestamps.
            DateTime min = filtered[0].Timestamp;
            DateTime max = filtered[^1].Timestamp;
            w.WriteLine($"Time range: {min:yyyy-MM-dd HH:mm:ss} → {max:yyyy-MM-dd HH:mm:ss} ({max - min})");
            written++;
        }
        w.WriteLine();
        written++;

        // Breakdown by kind
        w.WriteLine("# By category");
        written++;
        // Groups are ranked by size, largest first. OrderByDescending is stable, so ties keep the
        // order in which each kind first appears.
        foreach (var group in filtered.GroupBy(e => e.Kind).OrderByDescending(g => g.Count()))
        {
            w.WriteLine($"  {group.Key,-18} {group.Count()}");
            written++;
        }
        w.WriteLine();
        written++;

        // Top FileIds
        w.WriteLine("# Top 20 FileIds by event count");
        written++;
        // Entries without a FileId are left out here, unlike the by-file view, which groups them
        // under 0.
        foreach (var group in filtered.Where(e => e.FileId != null)
                                        .GroupBy(e => e.FileId!.Value)
                                        .OrderByDescending(g => g.Count())
                                        .Take(20))
        {
            string name = meta.KnownIds.TryGetValue(group.Key, out string? k) ? k : $"FileId={group.Key:X}";
            w.WriteLine($"  {name,-40} {group.Count()}");
            written++;
        }
        w.WriteLine();
        written++;

        // Top processes
        w.WriteLine("# Top 10 processes");
        written++;
        foreach (var group in filtered.Where(e => e.Process is not null)
                                        .GroupBy(e => e.Process!)
                                        .OrderByDescending(g => g.Count())
                                        .Take(10))
        {
            w.WriteLine($"  {group.Key,-40} {group.Count()}");
            written++;
        }
        w.WriteLine();
        written++;

        // Tags
        w.WriteLine("# Tag distribution (top 20)");
        written++;
        // This last section has no trailing blank line, so the count ends on the final tag row.
        foreach (var group in filtered.Where(e => e.Tag is not null)
                                        .GroupBy(e => e.Tag!)
                                        .OrderByDescending(g => g.Count())
                                        .Take(20))
        {
            w.WriteLine($"  {group.Key,-30} {group.Count()}");
            written++;
        }

        return (written, 0, 0);
    }

    /// <summary>
    /// None of these lines are counted by the writers. Every option is echoed so the output file
    /// records how it was produced. Known ids are printed in hex, the same way the views print
    /// them.
    /// </summary>
    private void WriteHeader(
        StreamWriter writer,
        LogMergerOptions options,
        ActivityMetadata meta,
        string tzInfo)
    {
        // This is the time of writing the file, in round-trip format, not a time taken from any
        // log.
        writer.WriteLine($"# Merged log — {DateTime.Now:O}");
        writer.WriteLine("# Time zone   : " + tzInfo);
        writer.WriteLine("# Activity DB : " + (options.ActivityDbPath ?? "(none)"));
        writer.WriteLine("# App logs    : " + string.Join(", ", options.AppLogPaths));
        writer.WriteLine("# RalveRia logs : " + string.Join(", ", options.RalveRiaLogPaths));
        writer.WriteLine($"# View mode   : {options.ViewMode}");
        writer.WriteLine($"# Filters     : file={options.FileFilter ?? "-"} process={options.ProcessFilter ?? "-"} categories={options.Categories} tags={string.Join(",", options.Tags)} minLevel={options.MinLevel} from={options.FromTime} to={options.ToTime} grep={options.GrepRegex ?? "-"} exclude={options.ExcludeRegex ?? "-"}");
        writer.WriteLine($"# Gap mark    : >{options.GapThreshold}");
        writer.WriteLine("# App-start   : " + (options.DetectAppStarts ? "detect" : "off"));
        writer.WriteLine();

        if (meta.KnownIds.Count > 0)
        {
            writer.WriteLine("# Known FileIds");
            foreach ((long id, string name) in meta.KnownIds)
                writer.WriteLine($"#   {name} = FileId={id:X}");
            writer.WriteLine();
        }
        if (meta.KnownNodeIds.Count > 0)
        {
            writer.WriteLine("# Known NodeIds");
            foreach ((Guid id, string name) in meta.KnownNodeIds)
                writer.WriteLine($"#   {name} = {id}");
            writer.WriteLine();
        }
    }

    // ===================================================================
    // Formatting
    // ===================================================================

    private static string FormatLine(MergedEntry entry, bool showSourceTag)
    {
        // Without tags, a line is the timestamp string and the text. With tags, the entry's
        // Source, not its Kind, picks A, L or N, and any other source gets a blank tag.
        if (!showSourceTag) return entry.TimestampString + " " + entry.Text;
        string tag = entry.Source switch
        {
            LineSource.Activity => "[A]",
            LineSource.AppLog => "[L]",
            LineSource.RalveRiaLog => "[N]",
            _ => "[ ]",
        };
        return $"{entry.TimestampString} {tag} {entry.Text}";
    }

    private static string FormatGap(TimeSpan gap)
    {
        // Values are truncated, not rounded. For example, 90 minutes gives "1h 30m", 75 seconds
        // gives "1m 15s" and 42.7 seconds gives "42s". Gaps over a day still show as hours, such
        // as "26h 0m".
        if (gap.TotalHours >= 1) return $"{(int)gap.TotalHours}h {gap.Minutes}m";
        if (gap.TotalMinutes >= 1) return $"{(int)gap.TotalMinutes}m {gap.Seconds}s";
        return $"{(int)gap.TotalSeconds}s";
    }

    // ===================================================================
    // Output path
    // ===================================================================

    private static string ResolveOutputPath(LogMergerOptions options)
    {
        // An explicit path is used as given. Otherwise a name stamped to the second goes in the
        // temp folder, so two merges in the same second share a file and the second one overwrites
        // it.
        if (!string.IsNullOrWhiteSpace(options.OutputPath)) return options.OutputPath!;
        string fileName = $"nl-merged-{DateTime.Now:yyyy-MM-dd-HHmmss}.log";
        return Path.Combine(Path.GetTempPath(), fileName);
    }
}

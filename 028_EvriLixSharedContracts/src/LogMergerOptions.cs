/*
 * Immutable option set whose property initializers supply the defaults: all categories, Trace as
 * the lowest level, a five-minute gap threshold, and OpenAfterMerge, ShowSourceTags and
 * DetectAppStarts switched on.
 */
namespace EvriLix.Shared.Contracts;

public sealed record LogMergerOptions {
    /// <summary>
    /// Path strings default to empty rather than null, so they are never null unless a caller
    /// assigns null.
    /// </summary>
    public string ActivityDbPath { get; init; } = "";
    /// <summary>
    /// Array.Empty supplies a shared empty instance, so a list left unset is empty, not null.
    /// </summary>
    public IReadOnlyList<string> AppLogPaths { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> RalveRiaLogPaths { get; init; } = Array.Empty<string>();
    public string OutputPath { get; init; } = "";
    public bool OpenAfterMerge { get; init; } = true;
    public bool ShowSourceTags { get; init; } = true;
    public LogMergerViewMode ViewMode { get; init; } = LogMergerViewMode.Chronological;
    public string? FileFilter { get; init; }
    public string? ProcessFilter { get; init; }
    public LogMergerCategories Categories { get; init; } = LogMergerCategories.All;
    public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
    public LogMergerLevel MinLevel { get; init; } = LogMergerLevel.Trace;
    public TimeSpan? FromTime { get; init; }
    public TimeSpan? ToTime { get; init; }
    public string? GrepRegex { get; init; }
    public string? ExcludeRegex { get; init; }
    public TimeSpan GapThreshold { get; init; } = TimeSpan.FromMinutes(5);
    public bool DetectAppStarts { get; init; } = true;
    public string? SourceTimeZone { get; init; }
}

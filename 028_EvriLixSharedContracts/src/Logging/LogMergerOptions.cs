using System;
using System.Collections.Generic;

namespace EvriLix.Shared.Contracts.Logging;

/// <summary>
/// Options for merging the activity database and log files into one log.
/// </summary>
public sealed record LogMergerOptions
{
    /// <summary>Path to the activity database.</summary>
    public required string ActivityDbPath { get; init; }

    /// <summary>Paths to .NET app log files.</summary>
    public required IReadOnlyList<string> AppLogPaths { get; init; } = [];

    /// <summary>Paths to core log files.</summary>
    public required IReadOnlyList<string> RalveRiaLogPaths { get; init; } = [];

    /// <summary>Path of the merged output file.</summary>
    public string OutputPath { get; init; } = "";

    /// <summary>Open the file in the default editor after merge.</summary>
    public bool OpenAfterMerge { get; init; } = true;

    /// <summary>Whether lines are annotated with their source.</summary>
    public bool ShowSourceTags { get; init; } = true;

    /// <summary>View mode of the merged output.</summary>
    public LogMergerViewMode ViewMode { get; init; } = LogMergerViewMode.Chronological;

    /// <summary>File filter.</summary>
    public string FileFilter { get; init; } = "";

    /// <summary>Process filter.</summary>
    public string ProcessFilter { get; init; } = "";

    /// <summary>Which categories to include.</summary>
    public LogMergerCategories Categories { get; init; } = LogMergerCategories.All;

    /// <summary>Tags to include.</summary>
    public IReadOnlyList<string> Tags { get; init; } = [];

    /// <summary>Minimum log level to include.</summary>
    public LogMergerLevel MinLevel { get; init; } = LogMergerLevel.Trace;

    /// <summary>Optional start of the time window.</summary>
    public TimeSpan? FromTime { get; init; }

    /// <summary>Optional end of the time window.</summary>
    public TimeSpan? ToTime { get; init; }

    /// <summary>Optional regex a line must match to be kept.</summary>
    public string GrepRegex { get; init; } = "";

    /// <summary>Optional regex that drops matching lines.</summary>
    public string ExcludeRegex { get; init; } = "";

    /// <summary>
    /// Minimum time delta between consecutive lines before a gap marker
    /// is inserted into the merged log. Default 5 minutes.
    /// </summary>
    public TimeSpan GapThreshold { get; init; } = TimeSpan.FromMinutes(5);

    /// <summary>Whether app start markers are added. Default true.</summary>
    public bool DetectAppStarts { get; init; } = true;

    /// <summary>Optional time-zone id of the source logs.</summary>
    public string? SourceTimeZone { get; init; }
}

/*
 * Reports a log merge's output path, line counts per source, gap and app-start marker counts, and
 * warnings.
 */
using System.Collections.Generic;

namespace EvriLix.Shared.Contracts.Logging;

public sealed record MergeResult(
    string OutputPath,
    int TotalLines,
    int ActivityEvents,
    int AppLogLines,
    int RalveRiaLogLines,
    int GapMarkers,
    int AppStartMarkers,
    IReadOnlyList<string> Warnings);

/*
 * Holds a merge's outcome: the output path, line and marker counts, and any warnings.
 */
using System.Collections.Generic;

namespace EvriLix.Shared.Contracts;

public sealed record MergeResult(
	string OutputPath,
	int TotalLines,
	int ActivityEvents,
	int AppLogLines,
	int RalveRiaLogLines,
	int GapMarkers,
	int AppStartMarkers,
	IReadOnlyList<string> Warnings
);

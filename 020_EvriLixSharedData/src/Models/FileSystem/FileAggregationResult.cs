/*
 * Holds the outcome of aggregating file operation requests as two arrays, filtered-out and
 * aggregated changes, with emptiness checks and an empty factory.
 */
using EvriLix.Shared.Data.Enums.FileSystem;

namespace EvriLix.Shared.Data.Models.FileSystem;

public class FileAggregationResult
{
	public required FileOperationRequest[] FilteredOutFileChanges { get; init; }
	public required FileOperationRequest[] AggregatedFileChanges { get; init; }

  public bool AnyAggregatedFiles() => AggregatedFileChanges.Length > 0;

	/// <summary>
	/// Empty only when both arrays are; filtered-out changes alone make this false while
	/// AnyAggregatedFiles also returns false.
	/// </summary>
	public bool IsEmpty() => FilteredOutFileChanges.Length == 0 && AggregatedFileChanges.Length == 0;

	public static FileAggregationResult CreateEmpty() =>
		new()
		{
			FilteredOutFileChanges = [],
			AggregatedFileChanges = []
		};
}

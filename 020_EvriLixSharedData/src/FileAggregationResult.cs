/*
 * Carries two arrays of file operation requests, one filtered out and one aggregated. Both arrays
 * must be set at construction, and CreateEmpty supplies empty ones.
 */
namespace EvriLix.Shared.Data;

public class FileAggregationResult
{
	public required FileOperationRequest  []  FilteredOutFileChanges { get; init; }
    public required FileOperationRequest [] AggregatedFileChanges  { get; init; }

    public bool AnyAggregatedFiles()
    {
        return AggregatedFileChanges.Length != 0;
    }

    public bool IsEmpty()
    {
		// True only when both arrays are empty, whereas AnyAggregatedFiles checks the aggregated
		// array alone.
		return 0 == FilteredOutFileChanges.Length && 0 == AggregatedFileChanges.Length;
    }

	public static FileAggregationResult CreateEmpty()
	{
		return new()
		{
			FilteredOutFileChanges = [],
            AggregatedFileChanges  = [],
        };
	}
}

namespace EvriLix.Shared.Contracts;

/// <summary>
/// <para>
/// Provides functionality for merging multiple text files
/// that match a given pattern into a single stream or output file.
/// </para>
/// </summary>
public interface ILogMerger
{
    /// <summary>
    /// Options pick the pattern and the output.
    /// </summary>
    MergeResult Merge(LogMergerOptions options);
}

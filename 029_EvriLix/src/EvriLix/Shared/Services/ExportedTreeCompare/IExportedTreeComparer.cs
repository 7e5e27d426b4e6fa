/*
 * Compares v3 and v4 exported-tree JSON strings and returns a read-only list of differences.
 */
namespace EvriLix.Shared.Services.ExportedTreeCompare;

public interface IExportedTreeComparer
{
    IReadOnlyList<TreeDiffItem> Compare(string v3Json, string v4Json);
}

/*
 * Kinds of file change, valued 0 to 3 in declared order.
 */
namespace EvriLix.Shared.Data;

public enum FileChangeType
{
    Created,
    Changed,
    Renamed,
    Deleted
}

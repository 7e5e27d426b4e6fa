/*
 * Marks whether a compared tree item is missing from v4 or extra in v4.
 */
namespace EvriLix.Shared.Services.ExportedTreeCompare;

public enum TreeDiffStatus
{
    MissingInV4,
    ExtraInV4
}

/*
 * Options for placeholder corruption: per-version corruption kinds, and a choice between
 * corrupting existing items or creating new ones.
 */
namespace EvriLix.UI.DebugHelpers.ViewModels;

public enum V3CorruptionType
{
    V4Identity,
    Duplicate,
    RandomGarbage,
}

public enum V4CorruptionType
{
    V3Identity,
    Duplicate,
    RandomGarbage,
    UnknownNodeId,
}

public enum CorruptionMode
{
    CorruptExisting,
    CreateNew,
}

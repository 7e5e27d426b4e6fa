/*
 * Immutable pairing of extended file attributes with a reparse tag.
 */
namespace EvriLix.Shared.Data;

public readonly record struct FileAttributeTag
{
    public required FileAttributesEx Attributes { get; init; }
    public required uint  ReparseTag { get; init; }
}

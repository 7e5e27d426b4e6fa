/*
 * Holds raw thumbnail image bytes with the reference of their node.
 */
namespace EvriLix.Shared.Data.Models.V4;

public class RalveRiaThumbnail
{
    public required byte[] ImageBytes { get; init; }
    public required NodeReference NodeReference { get; init; }
}

/*
 * Holds thumbnail image bytes together with a node reference.
 */
namespace EvriLix.Shared.Data;

public class RalveRiaThumbnail
{
    public required byte[] ImageBytes { get; init; }

    public required NodeReference NodeReference { get; init; }
}

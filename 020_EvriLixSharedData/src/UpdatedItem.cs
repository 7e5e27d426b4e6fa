/*
 * Carries only the ID of an item that was updated.
 */
namespace EvriLix.Shared.Data;

public class UpdatedItem {
  public required Guid ItemId { get; init; }
}

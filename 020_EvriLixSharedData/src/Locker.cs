using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Shared.Data;

/// <summary>
/// Immutable snapshot of talleto; every member is required, so an instance is always fully
/// populated at creation.
/// </summary>
public record Locker {
  public required Guid Id { get; init; }
  public required string Name { get; init; }
  public required LockerFile[] Files { get; init; }
  public required VaultItem TreeItem { get; init; }
  public required VaultItem DefinitionItem { get; init; }
  public required VaultItem RequestFolderItem { get; init; }
  public required ThumbnailMetadata ThumbnailsMetadata { get; init; }
  public required string FileTreeVersion { get; init; }
  public required int LockerVersion { get; init; }
}
